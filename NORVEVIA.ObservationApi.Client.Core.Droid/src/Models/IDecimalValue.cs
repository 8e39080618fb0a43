/*
 * Typed value contract exposing a decimal, plus the string form that IValue requires.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	public interface IDecimalValue:IValue
	{
		decimal Decimal { get; }
	}
}
