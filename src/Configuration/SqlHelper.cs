using System;

namespace Beldevo.Year_2021_Rep.Configuration
{
    /// <summary>
    /// Database settings: the connection string comes from the environment variable
    /// BELDEVO_CONNECTION unless the host sets it.
    /// </summary>
    public static class SqlHelper
    {
        public static string ConnectionString = Environment.GetEnvironmentVariable("BELDEVO_CONNECTION");

        /// <summary>
        /// 账套库
        /// </summary>
        public static string DBMainName = "jyjf2_main";

        /// <summary>
        /// 代码库
        /// </summary>
        public static string DBCodeName = "jyjf2_code";

        /// <summary>
        /// The account year database in use.
        /// </summary>
        public static string DBDataName;
    }
}
