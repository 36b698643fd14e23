/*
 * An empty internal class that declares no members and has no behaviour.
 */
using System.Runtime.CompilerServices;
using EvdeFen.Sql;
namespace SharePointConnector
{
	internal class AnalyzerPlaceholder
	{
	}
}
