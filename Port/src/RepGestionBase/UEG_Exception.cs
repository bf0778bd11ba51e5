/*
 * An exception that carries a numeric code beside its message.
 */
using System;

namespace RepGestionBase
{
	public class UEG_Exception : Exception
	{
		public readonly int Code;

		public UEG_Exception(int Code, string Message) : base(Message)
		{
			this.Code = Code;
		}
	}
}
