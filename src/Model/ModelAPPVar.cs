namespace Beldevo.Model
{
    /// <summary>
    /// One row of the appvar table: a setting stored in an account database.
    /// </summary>
    public class ModelAPPVar
    {
        public string KeyName { get; set; }

        public string Value { get; set; }
    }
}
