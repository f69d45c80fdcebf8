using System.Text;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore.Update;

namespace Bradenex.EntityFrameworkCore.Zen.Update.Internal
{
    /// <summary>
    /// Writes each modification followed by a SELECT: a generated identity is read back with
    /// @@IDENTITY, and the rows affected are checked with @@ROWCOUNT.
    /// </summary>
    public class ZenUpdateSqlGenerator : UpdateAndSelectSqlGenerator, IZenUpdateSqlGenerator
    {
        public ZenUpdateSqlGenerator([NotNull] UpdateSqlGeneratorDependencies dependencies)
            : base(dependencies)
        {
        }

        /// <summary>
        /// Gives, for example, "Id" = @@IDENTITY.
        /// </summary>
        protected override void AppendIdentityWhereCondition(StringBuilder commandStringBuilder, IColumnModification columnModification)
        {
            SqlGenerationHelper.DelimitIdentifier(commandStringBuilder, columnModification.ColumnName);
            commandStringBuilder.Append(" = @@IDENTITY");
        }

        /// <summary>
        /// Gives SELECT @@ROWCOUNT; whose one value is the rows the statement changed.
        /// </summary>
        protected override ResultSetMapping AppendSelectAffectedCountCommand(
            StringBuilder commandStringBuilder,
            string name,
            string schema,
            int commandPosition)
        {
            commandStringBuilder
                .Append("SELECT @@ROWCOUNT")
                .AppendLine(SqlGenerationHelper.StatementTerminator)
                .AppendLine();

            return ResultSetMapping.LastInResultSet | ResultSetMapping.ResultSetWithRowsAffectedOnly;
        }

        /// <summary>
        /// Gives, for example, @@ROWCOUNT = 1.
        /// </summary>
        protected override void AppendRowsAffectedWhereCondition(StringBuilder commandStringBuilder, int expectedRowsAffected)
            => commandStringBuilder.Append("@@ROWCOUNT = ").Append(expectedRowsAffected);
    }
}
