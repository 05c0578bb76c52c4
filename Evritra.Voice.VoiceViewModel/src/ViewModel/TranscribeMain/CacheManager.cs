using System.Collections.Concurrent;

namespace Evritra.Voice.VoiceViewModel.ViewModel.TranscribeMain
{
    /// <summary>
    /// The results of one speaker side kept aside while they are shown, so that a sentence already
    /// completed is not added to the list again.
    /// </summary>
    public class CacheManager
    {
        public ConcurrentQueue<CacheItem> CachedItems { get; } = new ConcurrentQueue<CacheItem>();
    }

    /// <summary>
    /// One cached result.
    /// </summary>
    public class CacheItem
    {
        public TranslateItem Item { get; set; }
    }
}
