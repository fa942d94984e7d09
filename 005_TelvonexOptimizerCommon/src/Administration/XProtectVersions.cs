/*
 * Central catalogue of known releases, each pairing the "major.minor" string used in comparisons
 * with its display name.
 */
using System.ComponentModel;

namespace Telvonex.OptimizerCommon.Administration
{
    /// <summary>
    /// Use this class instead of hard-coding XProtect versions in other places of the code.
    /// </summary>
    [Localizable(false)]
    public class XProtectVersions
    {
      /// <summary>
      /// Every Value is compared as a string in XProtectVersionService and parsed with
      /// System.Version in the standalone path, so it must stay a two-part numeric string with a
      /// two-digit major.
      /// </summary>
      public static readonly XProtectVersion Version2016 = new XProtectVersion("10.0", "2016");
      public static readonly XProtectVersion Version2016R2 = new XProtectVersion("10.1", "2016 R2");
      public static readonly XProtectVersion Version2016R3 = new XProtectVersion("10.2", "2016 R3");
      /// <summary>
      /// There is no 11.0 entry because release numbering for 2017 and later starts the minor part
      /// at 1.
      /// </summary>
      public static readonly XProtectVersion Version2017R1 = new XProtectVersion("11.1", "2017 R1");
      public static readonly XProtectVersion Version2017R2 = new XProtectVersion("11.2", "2017 R2");
      public static readonly XProtectVersion Version2017R3 = new XProtectVersion("11.3", "2017 R3");
      public static readonly XProtectVersion Version2018R1 = new XProtectVersion("12.1", "2018 R1");
      public static readonly XProtectVersion Version2018R2 = new XProtectVersion("12.2", "2018 R2");
      public static readonly XProtectVersion Version2018R3 = new XProtectVersion("12.3", "2018 R3");
      public static readonly XProtectVersion Version2019R1 = new XProtectVersion("13.1", "2019 R1");
      public static readonly XProtectVersion Version2019R2 = new XProtectVersion("13.2", "2019 R2");
      public static readonly XProtectVersion Version2019R3 = new XProtectVersion("13.3", "2019 R3");
      /// <summary>
      /// Majors jump from 13 to 20 because 2020 and later releases use the year minus 2000, so
      /// string order still rises with release year.
      /// </summary>
      public static readonly XProtectVersion Version2020R1 = new XProtectVersion("20.1", "2020 R1");
      public static readonly XProtectVersion Version2020R2 = new XProtectVersion("20.2", "2020 R2");
      /// <summary>
      /// Releases between 2020 R2 and 2022 R2 have no entries, so callers cannot require them by
      /// name.
      /// </summary>
      public static readonly XProtectVersion Version2022R2 = new XProtectVersion("22.2", "2022 R2");
      public static readonly XProtectVersion Version2022R3 = new XProtectVersion("22.3", "2022 R3");
      public static readonly XProtectVersion Version2023R2 = new XProtectVersion("23.2", "2023 R2");
      public static readonly XProtectVersion Version2023R3 = new XProtectVersion("23.3", "2023 R3");
	    public static readonly XProtectVersion Version2024R1 = new XProtectVersion("24.1", "2024 R1");
        public static readonly XProtectVersion Version2024R2 = new XProtectVersion("24.2", "2024 R2");
    }
}
