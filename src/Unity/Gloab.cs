using System;

namespace Beldevo.Year_2021_Rep.Unity
{
    public static class Gloab
    {
        public static string Token;

        /// <summary>
        /// The server's base URL, ending with '/': the environment variable BELDEVO_INTERFACEURL
        /// unless the host sets it.
        /// </summary>
        public static string interfaceurl = Environment.GetEnvironmentVariable("BELDEVO_INTERFACEURL");

        /// <summary>
        /// The password of the last successful sign-in.
        /// </summary>
        public static string Login;
    }
}
