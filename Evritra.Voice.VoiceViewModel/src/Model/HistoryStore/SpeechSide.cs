/*
 * Two sides of speech: Local is 0, Remote is 1.
 */
using System.Diagnostics.CodeAnalysis;

#nullable enable annotations

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
	public enum SpeechSide
	{
		Local,
		Remote
	}
}
