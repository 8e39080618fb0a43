/*
 * Typed value contract exposing a string, plus the string form that IValue requires.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	public interface IStringValue:IValue
	{
		string String { get; }
	}
}
