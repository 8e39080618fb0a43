/*
 * Typed value contract exposing a DateTime, plus the string form that IValue requires.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	public interface IDatetimeValue:IValue
	{
		DateTime Datetime { get; }
	}
}
