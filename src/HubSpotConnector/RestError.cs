/*
 * Declares an internal error type that derives from ErrorFactory and adds no members.
 */
using EvdeFen.Sql;

namespace HubSpotConnector
{
	internal class RestError : ErrorFactory
	{
	}
}
