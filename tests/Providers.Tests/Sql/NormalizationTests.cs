using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.Sql
{
    public class NormalizationTests
    {
        private static string Normalized(string sql, params string[] options)
        {
            SqlParser parser = SqlParser.Parse(sql);
            parser.Normalize(NormalizationOption.BuildNormalizationOption(options), null);
            return parser.GetStatement().ToString();
        }

        [Theory]
        [InlineData("OperationExpression", "SELECT C1 FROM B WHERE @p < B.C1 + 10", "SELECT C1 FROM B WHERE (B.C1 + 10) > @p")]
        [InlineData("CriteriaWithNot", "SELECT C1 FROM A WHERE NOT (A.C1 = 10 AND NOT A.C2 < 5)", "SELECT C1 FROM A WHERE (A.C1 <> 10 OR A.C2 < 5)")]
        [InlineData("ReplaceCaseWithNotIn", "SELECT C1 FROM A WHERE CASE WHEN A.C1 IN (1, 2) THEN 0 ELSE 1 END = 1", "SELECT C1 FROM A WHERE (A.C1 NOT IN (1, 2) OR A.C1 IS NULL)")]
        [InlineData("PredictTrue", "SELECT C1 FROM A WHERE 1 = 1 AND A.C2 = 3", "SELECT C1 FROM A WHERE A.C2 = 3")]
        [InlineData("ConstantColumn", "SELECT 'STR' c1, 0 c2, C5 FROM A", "SELECT 'STR', 0, C5 FROM A")]
        [InlineData("MinimizeCriteria", "SELECT C1 FROM A WHERE A.C1 < 10 AND A.C1 > 10", "SELECT C1 FROM A WHERE NULL = NULL")]
        public void StepRewritesTheStatement(string option, string sql, string expected)
        {
            Assert.Equal(expected, Normalized(sql, option));
        }
    

        [Fact]
        public void DefaultStepsTurnTheComparisonAndResolveTheAlias()
        {
            SqlParser parser = SqlParser.Parse("SELECT p.name FROM people p WHERE NOT 30 < p.age");
            parser.Normalize(NormalizationOption.BuildNormalizationOption(NormalizationOption.DEFAULT_NORMALIZATIONS), null);
            SqlStatement statement = parser.GetStatement();
            Assert.Equal("SELECT p.name FROM people AS p WHERE p.age <= 30", statement.ToString());
            Assert.Same(statement.GetTable(), statement.GetColumns().Get(0).GetTable());
        }

        [Fact]
        public void AStepErrorIsCollectedAndTheNextStepsRun()
        {
            SqlStatement statement = SqlParser.Parse("SELECT C1 FROM A WHERE 10 < A.C1").GetStatement();
            List<Exception> errors = new List<Exception>();
            new NormalizationPipeline(NormalizationOption.BuildNormalizationOption(new[] { "RightJoin", "Criteria" }), null, errors).Normalize(statement);
            Assert.IsType<NotSupportedException>(Assert.Single(errors));
            Assert.Equal("SELECT C1 FROM A WHERE A.C1 > 10", statement.ToString());
        }
    }
}
