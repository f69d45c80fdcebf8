// Stand-in for the Zen ADO.NET client (Pervasive.Data.SqlClient) and engine, on Microsoft.Data.Sqlite.
namespace Pervasive.Data.SqlClient
{
    /// <summary>
    /// Zen's parameter types; the provider names the type only.
    /// </summary>
    public enum PsqlDbType
    {
        Char,
        VarChar,
        NChar,
        NVarChar,
        LongVarChar,
        NLongVarChar
    }
}

namespace DDInt.Common
{
    /// <summary>
    /// How parameters are written in the text; in Oracle mode they are bound by name.
    /// </summary>
    public enum CommonParameterMode
    {
        Default,
        Oracle
    }
}
