namespace OMInterfaces
{
    /// <summary>
    /// One business name as IBusinessName hands it out: its id, name, code, short name and enabled state.
    /// </summary>
    public class BusinessNameClass
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string ShortName { get; set; } = string.Empty;
        public bool IsEnabled { get; set; }
    }
}
