namespace GleamTech.Data
{
    /// <summary>
    /// The databases a <see cref="DbProvider"/> works with, told apart by ADO.NET invariant name.
    /// </summary>
    public enum DbProviderType
    {
        /// <summary>
        /// System.Data.VistaDB: an embedded database file.
        /// </summary>
        VistaDB,

        /// <summary>
        /// System.Data.SqlClient: a SQL Server database.
        /// </summary>
        SqlServer
    }
}
