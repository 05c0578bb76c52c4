/*
 * Holds the data for one note-editor entry: its name and kind, the paths of its text and audio
 * files, creation and update times, duration, source and target text summaries, and audio flags,
 * with IsOnlyAudio starting false.
 */
using System;

namespace Evritra.Voice.VoiceViewModel.Model.NoteEditor
{
    public class NoteEditorInfoItem
    {
        public string Name { get; set; } 

        public NoteEditorInfoItemType InfoItemType { get; set; }

        public string TextFilePath { get; set; }

        public string AudioFilePath { get; set; }

        public DateTimeOffset CreateTime { get; set; }

        public DateTimeOffset UpdateTime { get; set; }

        public TimeSpan Duration { get; set; }

        public string SourceTextSummary { get; set; }

        public string TargetTextSummary { get; set; }


        public bool IsSupportAudio { get; set; }

        public bool IsOnlyAudio { get; set; } =false;

    }
}
