namespace Telratro
{
    public enum ErrorReason
    {
        None,
        /// <summary>
        /// The remaining reasons each name a specific missing record or mismatch.
        /// </summary>
        UnknownPotentiallyRecoverableError, // server is down, connection is lost, ...
        IdNotInDatabase,
        LocalFileDoesNotExist,
        UnexpectedSize,
        UnexpectedHash
    }
}
