using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Telvonex.OptimizerCommon.Util
{
	class EnumHelper
	{
		public static string GetDescription (Enum value)
		{
			var fi = value.GetType ().GetMember (value.ToString ()).FirstOrDefault ();
			var attribute = fi == null ? null : fi.GetCustomAttribute (typeof (DescriptionAttribute)) as DescriptionAttribute;

			if (attribute != null) {
				return attribute.Description;
			}

			return value.ToString ();
		}

		public static bool HasDescription (Enum value)
		{
			var fi = value.GetType ().GetMember (value.ToString ()).FirstOrDefault ();
			var attribute = fi == null ? null : fi.GetCustomAttribute (typeof (DescriptionAttribute)) as DescriptionAttribute;

			return attribute != null;
		}
	}
}
