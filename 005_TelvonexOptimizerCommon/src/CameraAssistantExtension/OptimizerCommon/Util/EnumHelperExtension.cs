namespace CameraAssistantExtension.OptimizerCommon.Util
{
  using System;
  using System.ComponentModel;
  using System.Linq;

  /// <summary>
  /// Class for extension methods on Enum type.
  /// </summary>
  internal static class EnumHelperExtension
  {
    /// <summary>
    /// Gets description for a Enum value decorated with Description attribute.
    /// </summary>
    /// <param name="value">Enum value to fetch decription for.</param>
    /// <returns>The description if it has Description attribute, else tostring of Enum.</returns>
    public static string GetDescription(this Enum value)
    {
      var memberInfo = value
          .GetType()
          .GetMember(value.ToString())
          .FirstOrDefault();

      var attribute = memberInfo == null
          ? null
          : Attribute.GetCustomAttribute(memberInfo, typeof(DescriptionAttribute))
              as DescriptionAttribute;

      return attribute != null ? attribute.Description : value.ToString();
    }
  }
}
