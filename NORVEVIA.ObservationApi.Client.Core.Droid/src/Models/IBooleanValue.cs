/*
 * Typed value contract exposing a boolean, plus the string form that IValue requires.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	public interface IBooleanValue:IValue
	{
		bool Boolean { get; }
	}
}
