namespace Oracle.Management.Omo
{
    /// <summary>
    /// A database object as the data explorer sends it to the client
    /// </summary>
    public class DatabaseObject
    {
        public string Schema { get; set; }
        public string Name { get; set; }
    }
}
