/*
 * Kinds of meeting content item, marked Serializable. Values are positional, 0 to 4, so inserting
 * a member shifts the numbers of every member after it.
 */
using Evritra.Voice.VoiceViewModel.Common;
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using Evritra.Voice.VoiceViewModel.ViewModel.common;
using Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords;
using Evritra.Voice.VoiceViewModel.ViewModel.Setting;
using System;
using System.Diagnostics.Eventing.Reader;
using System.Security.AccessControl;


#nullable enable annotations

namespace Evritra.Voice.VoiceViewModel.Model.HistoryStore
{
	[Serializable]
	public enum MeetingContentItemType
	{
		Transcribe,
		Translation,
		Dictation,
		Tag,
		ScreenShot,
	}
}
