/*
 * A single shared component that tracks whether a recording preview is available.
 * ReplayKitAvailable returns true, so ReplayKitEnabled is true and each guard passes.
 * OnPreviewAvailable sets the preview flag, and DiscardRecording clears it; OnPreviewFinished also
 * calls DiscardRecording.
 */
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Social
{
    public class ScreenRecorder : Singleton<ScreenRecorder>
    {
        public bool PreviewAvailable = false;
        public bool m_recordingEnabled = false;

        void Start()
        {
        }

        void OnDestroy()
        {
        }

        public void StartRecording()
        {
            // This guard prints a message before returning when ReplayKitEnabled is false; the
            // other guards return silently.
            if (!ReplayKitEnabled()) { print("StartRecording fails - ReplayKitEnabled is false"); return; }
        }

        public void StopRecording()
        {
            if (!ReplayKitEnabled()) { return; }
        }

        public void DisplayRecording()
        {
            if (!ReplayKitEnabled()) { return; }
        }

        public void DiscardRecording()
        {
            if (!ReplayKitEnabled()) { return; }
            // Clearing the flag here covers both an explicit discard and the end of a preview.
            PreviewAvailable = false;
        }

        public void ToggleRecordingEnabled(bool enabled)
        {
        }

        public bool ReplayKitAvailable()
        {
            return true;
        }

        public bool ReplayKitEnabled()
        {
            if (!ReplayKitAvailable()) { return false; }
            return true;
        }

        private void OnStartRecordingError()
        {
        }

        private void OnStopRecordingError()
        {
        }

        private void OnPreviewAvailable()
        {
            PreviewAvailable = true;
        }

        private void OnPreviewFinished()
        {
            DiscardRecording();
        }
    }
}
