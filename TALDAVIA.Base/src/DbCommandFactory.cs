using System.Data.Common;

namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// Gives the builders a new command on the caller's connection, e.g. connection.CreateCommand.
    /// </summary>
    public delegate DbCommand DbCommandFactory();
}
