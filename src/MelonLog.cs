using MelonLoader;

namespace SleddingChatTranslator
{
    /// <summary>The mod's log, over the logger MelonLoader hands the mod.</summary>
    internal sealed class MelonLog
    {
        private readonly MelonLogger.Instance _logger;

        public MelonLog(MelonLogger.Instance logger)
        {
            _logger = logger;
        }

        public void LogInfo(string message) => _logger.Msg(message);

        public void LogWarning(string message) => _logger.Warning(message);
    }
}
