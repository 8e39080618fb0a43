/*
 * Validation strategy that checks either raw text or a value container against property
 * constraints, returning whether it is valid and giving a message through an out parameter.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
	public interface IValidatorStrategy
	{
		bool IsValid(string input, PropertyConstraints constraints, out string message);

		bool IsValid(IValueContainer input, PropertyConstraints constraints, out string message);
	}
}
