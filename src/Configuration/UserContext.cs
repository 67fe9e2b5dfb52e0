using Beldevo.Year_2021_Rep.Model;
using Beldevo.Year_2021_Rep.Model.Account;
using Beldevo.Year_2021_Rep.Model.Enums;

namespace Beldevo.Year_2021_Rep.Configuration
{
    /// <summary>
    /// The signed-in account and its settings; the host program fills it.
    /// </summary>
    public class UserContext
    {
        private static readonly UserContext instance = new UserContext();

        public static UserContext Instance
        {
            get { return instance; }
        }

        public ModelAccountInfo Account { get; set; }

        public ModelRegionInfo AccountRegionInfo { get; set; }

        /// <summary>
        /// Null unless the account is a single school.
        /// </summary>
        public ModelSchoolInfo AccountSchoolInfo { get; set; }

        public int CurrentYear { get; set; }

        public DataBaseOptions DataBaseOption { get; set; }

        public string DBVersion { get; set; }

        public string CodePackageFolder { get; set; }
    }
}
