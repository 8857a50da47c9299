// Stand-in for NatCam's documentation attribute (NatCamU.Core.Utilities.ExtDoc).
using System;

namespace NatCamU.Core.Utilities
{
	public class ExtDocAttribute : Attribute
	{
		public ExtDocAttribute(int id)
		{
		}
	}
}
