using System;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	/// <summary>
	/// Defines a contract for a value container. A value container can hold multiple types.
	/// </summary>
	public interface IValueContainer:IValue
	{
		/// <summary>
		/// Gets the integer value.
		/// </summary>
		/// <value>
		/// The integer.
		/// </value>
		int? Integer { get; }

		/// <summary>
		/// Gets the string value.
		/// </summary>
		/// <value>
		/// The string.
		/// </value>
		string String { get; }

		/// <summary>
		/// Gets the decimal value.
		/// </summary>
		/// <value>
		/// The decimal.
		/// </value>
		decimal? Decimal { get; }

		/// <summary>
		/// Gets the datetime value.
		/// </summary>
		/// <value>
		/// The datetime.
		/// </value>
		DateTime? Datetime { get; }

		/// <summary>
		/// Gets the code table value identifier.
		/// </summary>
		/// <value>
		/// The code table value identifier.
		/// </value>
		string CodeTableValueId { get; }

		/// <summary>
		/// Gets the boolean value.
		/// </summary>
		/// <value>
		/// The boolean.
		/// </value>
		bool? Boolean { get; }
		/// <summary>
		/// GPS latitude. It is read as a pair with Longitude.
		/// </summary>
		double? Latitude { get; }
		/// <summary>
		/// GPS longitude. IsGps and ToGpsValue read it together with Latitude.
		/// </summary>
		double? Longitude { get; }

		/// <summary>
		/// Gets the type indicator of this value container. The valuies for the discriminator are limited to the following values: Integer, String, Decimal, DateTime, Boolean, CodeTableValue.
		/// </summary>
		/// <value>
		/// The discriminator.
		/// </value>
		string Discriminator { get; }

		/// <summary>
		/// Assigns the values from another value container.
		/// </summary>
		/// <param name="other">The other value container.</param>
		void AssignFrom(IValueContainer other);

		/// <summary>
		/// Creates a copy of the current value container.
		/// </summary>
		/// <returns></returns>.
		IValueContainer Copy();

		/// <summary>
		/// Clears this value container. The discriminator will be null and all values will be null.
		/// </summary>
		void Clear();

		/// <summary>
		/// Determines whether another value container holds to same value as this value container.
		/// </summary>
		/// <param name="other">The other value container.</param>
		/// <returns>
		///   <c>true</c> if the other container holds the same value; otherwise, <c>false</c>.
		/// </returns>
		bool IsEqualTo(IValueContainer other);

		/// <summary>
		/// Gets a value indicating whether this value container is empty.
		/// </summary>
		/// <value>
		///   <c>true</c> if this value container is empty; otherwise, <c>false</c>.
		/// </value>
		bool IsEmpty { get; }

		/// <summary>
		/// Gets a value indicating whether the value holds an integer value.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is integer; otherwise, <c>false</c>.
		/// </value>
		bool IsInteger { get; }

		/// <summary>
		/// Gets a value indicating whether the value holds a string value.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is string; otherwise, <c>false</c>.
		/// </value>
		bool IsString { get; }

		/// <summary>
		/// Gets a value indicating whether the value holds a decimal value.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is decimal; otherwise, <c>false</c>.
		/// </value>
		bool IsDecimal { get; }

		/// <summary>
		/// Gets a value indicating whether the value holds a boolean value.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is boolean; otherwise, <c>false</c>.
		/// </value>
		bool IsBoolean { get; }

		/// <summary>
		/// Gets a value indicating whether the value holds a code table value.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is code table value; otherwise, <c>false</c>.
		/// </value>
		bool IsCodeTableValue { get; }

		/// <summary>
		/// Gets a value indicating whether the value holds a datetime value.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is datetime; otherwise, <c>false</c>.
		/// </value>
		bool IsDatetime { get; }

		/// <summary>
		/// Gets a value indicating whether the container holds a GPS position.
		/// </summary>
		bool IsGps { get; }

		/// <summary>
		/// Returns the held value as the typed interface that matches the discriminator.
		/// </summary>
		IValue ToValue();

		/// <summary>
		/// Typed view for integer values. Check IsInteger before calling it.
		/// </summary>
		IIntegerValue ToIntegerValue();

		/// <summary>
		/// Typed view for string values. Check IsString before calling it.
		/// </summary>
		IStringValue ToStringValue();

		/// <summary>
		/// Typed view for decimal values. Check IsDecimal before calling it.
		/// </summary>
		IDecimalValue ToDecimalValue();

		/// <summary>
		/// Typed view for datetime values. Check IsDatetime before calling it.
		/// </summary>
		IDatetimeValue ToDatetimeValue();

		/// <summary>
		/// Typed view for code table values. Check IsCodeTableValue before calling it.
		/// </summary>
		ICodeTableValueValue ToCodeTableValueValue();

		/// <summary>
		/// Typed view for boolean values. Check IsBoolean before calling it.
		/// </summary>
		IBooleanValue ToBooleanValue();

		/// <summary>
		/// Typed view for GPS values. Check IsGps before calling it.
		/// </summary>
		IGpsValue ToGpsValue();
	}
}
