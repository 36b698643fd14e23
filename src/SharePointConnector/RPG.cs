namespace SharePointConnector
{
    /// <summary>
    /// Base of the sign-in parameter builders (AuthenticationBase).
    /// </summary>
    internal abstract class RPG
    {
    }
}
