namespace GALREVAN.BaseService.DB.Configs
{
    /// <summary>
    /// DbType "Postgres" or "PostgresDatabase" selects PostgreSQL; any other value SQL Server.
    /// </summary>
    public class BaseServiceDBSettings
    {
        public string? ConnectionString { get; set; }
        public string? DbType { get; set; }
    }
}
