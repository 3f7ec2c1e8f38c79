namespace Tai.Data
{
    /// <summary>
    /// A row of table Configs.
    /// </summary>
    public class Config
    {
        public string Key { get; set; }
        public string Site { get; set; }
        public string Lang { get; set; }
        public string Content { get; set; }
    }
}
