namespace DalviRo.Licensing
{
    /// <summary>The licence server's answer to freeing an activation.</summary>
    public sealed class ReleaseResult
    {
        internal ReleaseResult(bool success, string message, bool clearedThisMachine)
        {
            Success = success;
            Message = message;
            ClearedThisMachine = clearedThisMachine;
        }

        /// <summary>Whether the server freed it.</summary>
        public bool Success { get; }

        /// <summary>The server's words, or why nothing was freed.</summary>
        public string Message { get; }

        /// <summary>Whether the activation freed was this machine's, so its stored licence was removed.</summary>
        public bool ClearedThisMachine { get; }
    }
}
