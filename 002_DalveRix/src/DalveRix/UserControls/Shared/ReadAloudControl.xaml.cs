/*
 * Reads host-supplied text aloud through a System.Speech synthesizer, one slice at a time. A
 * single toggle button handles play, pause and resume, and a separate button stops. Starting takes
 * the text from textProvider, splits it with ReadAloudContent.chunks and speaks slice 0. Each
 * SpeakCompleted event is posted to the UI thread and, if it belongs to the prompt last queued,
 * advances activeChunk and speaks the next slice until the list runs out. The handlers share
 * state, chunks, activeChunk and currentPrompt, and render redraws the buttons, tooltip, status
 * text and phraseChanged callback from them after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MireLio.Util;
using MireLio.Util.ReadAloud;
using MireLio.Util.Theme;
using MaterialDesignThemes.Wpf;
using System.Speech.Synthesis;
namespace DalveRix.UserControls.Shared
{
    /// <summary>
    /// Full-text Read Aloud, backed by the standard System.Speech synthesizer. Play speaks from the
    /// beginning, Pause freezes the current chunk, Resume continues it, and Stop ends the session.
    ///
    /// Architecture: the content is split into sentence-bounded slices and handed to SpeakAsync one at
    /// a time; the engine fires SpeakCompleted when a slice finishes and we immediately queue the next.
    /// Every control simply asks the engine to pause, resume, or cancel the current utterance.
    ///
    /// The host supplies the text through textProvider at click time, and may receive the phrase for
    /// each slice through phraseChanged (null when idle) to highlight it in a document.
    /// </summary>
    public partial class ReadAloudControl : UserControl
    {
        /// <summary>
        /// In Idle there is no session, activeChunk is -1, and render hides the stop button and the
        /// status text.
        /// </summary>
        private enum ReaderState { Idle, Playing, Paused }

        /// <summary>Provides the complete text to read, captured when listening starts.</summary>
        public Func<string> textProvider { get; set; }
        /// <summary>The caption beside the button, also used as its accessible name.</summary>
        public string label { get; set; } = "Read aloud";
        /// <summary>Show the "Reading 3 of 9" status pill (default shown). Embedded uses turn it off.</summary>
        public bool showStatus { get; set; } = true;
        /// <summary>Invoked with the sentence about to be spoken (null when idle) so the host can highlight it.</summary>
        public Action<string> phraseChanged { get; set; }

        /// <summary>
        /// Null until the first successful play, and null again after unload.
        /// </summary>
        private SpeechSynthesizer synth;
        private ReaderState state = ReaderState.Idle;
        private List<string> chunks = new List<string>();
        /// <summary>
        /// Index into chunks of the slice being spoken; for example, 2 in a 9-slice list shows as
        /// "Reading 3 of 9".
        /// </summary>
        private int activeChunk = -1;
        /// <summary>
        /// The prompt returned by the last SpeakAsync call; completion events for any other prompt
        /// are ignored.
        /// </summary>
        private Prompt currentPrompt;
        /// <summary>
        /// Never set back to true, so once the engine fails to start or a toggle throws, render
        /// keeps the toggle button disabled.
        /// </summary>
        private bool available = true;

        public ReadAloudControl()
        {
            InitializeComponent();
            // Unloading releases the engine; rendering on Loaded draws the idle look before the
            // first click.
            this.Unloaded += (s, e) => shutdown();
            this.Loaded += (s, e) => render();
        }

        /// <summary>
        /// Lazily constructs the engine on the default audio device, preferring an en-NG voice, then an
        /// en-GB voice, then any English voice. Returns false (and marks the control unavailable) when
        /// speech is not available on this machine, so the button can show its disabled state instead
        /// of failing on every click.
        /// </summary>
        private bool ensureSynth()
        {
            // Later calls reuse the engine built on the first success.
            if (synth != null) return true;
            try
            {
                synth = new SpeechSynthesizer();
                synth.SetOutputToDefaultAudioDevice();
                synth.Rate = -1; // a touch slower than the default
                // Only enabled voices are candidates; when none has an English culture, the engine
                // keeps its default voice.
                VoiceInfo voice = pickVoice(synth.GetInstalledVoices().Where(v => v.Enabled).Select(v => v.VoiceInfo).ToList());
                if (voice != null) synth.SelectVoice(voice.Name);
                synth.SpeakCompleted += Synth_SpeakCompleted;
                return true;
            }
            catch (Exception ex)
            {
                Helpers.log("ReadAloudControl: speech engine unavailable: " + ex.Message, false);
                // Clearing synth means a half-built engine is never reused; render then shows the
                // unavailable tooltip.
                try { synth?.Dispose(); } catch { }
                synth = null;
                available = false;
                render();
                return false;
            }
        }

        private static VoiceInfo pickVoice(List<VoiceInfo> voices)
        {
            // Case-insensitive prefix match on the culture name; a voice with no culture compares
            // as "" and matches nothing. With only en-US and fr-FR installed, en-NG and en-GB find
            // nothing and "en" picks en-US.
            Func<String, VoiceInfo> pick = (prefix) => voices.FirstOrDefault(v =>
                (v.Culture?.Name ?? "").StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return pick("en-NG") ?? pick("en-GB") ?? pick("en");
        }

        // Play / Pause / Resume all live behind the one toggle button.
        private void Toggle_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored once the control is unavailable, even though render also disables
            // the button.
            if (!available) return;
            try
            {
                switch (state)
                {
                    case ReaderState.Playing:
                        synth.Pause();
                        state = ReaderState.Paused;
                        break;
                    case ReaderState.Paused:
                        synth.Resume();
                        state = ReaderState.Playing;
                        break;
                    default:
                        // startFromBeginning renders by itself, so this path returns before the
                        // shared render call.
                        startFromBeginning();
                        return;
                }
                render();
            }
            catch (Exception ex)
            {
                Helpers.log("ReadAloudControl toggle failed: " + ex.Message, false);
                // An engine error during pause or resume disables the control for good and drops
                // it to idle.
                available = false;
                reset();
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            stop();
        }

        private void startFromBeginning()
        {
            // Ending any earlier session first makes its pending completion events get discarded.
            stop();
            // The text is read once here, so later changes in the host are not seen until the next
            // play; a null provider or null text becomes an empty string.
            chunks = ReadAloudContent.chunks(textProvider?.Invoke() ?? "", 100);
            // Splitting comes before ensureSynth, so empty text leaves the control idle without
            // building the engine.
            if (chunks.Count == 0 || !ensureSynth()) return;
            activeChunk = 0;
            state = ReaderState.Playing;
            render();
            // render runs before speak, so the status already reads "Reading 1 of N" and the host
            // already has the first slice's phrase while it is spoken.
            speak(activeChunk);
        }

        private void speak(int index)
        {
            try
            {
                // SpeakAsync returns at once; the prompt is kept so the completion handler can
                // tell this slice's event from stale ones.
                currentPrompt = synth.SpeakAsync(chunks[index]);
            }
            catch (Exception ex)
            {
                // The engine can refuse synthesis outside a desktop audio session — stop, never crash.
                Helpers.log("ReadAloudControl speak failed: " + ex.Message, false);
                reset();
            }
        }

        private void Synth_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            // The work is posted to the dispatcher so that state and controls are only touched on
            // the UI thread.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Ignore events for anything we did not queue ourselves, and after a cancelled/idle session.
                if (e.Cancelled || !ReferenceEquals(e.Prompt, currentPrompt) || state == ReaderState.Idle) return;
                int next = activeChunk + 1;
                // After the last slice the session ends with reset rather than stop, because
                // nothing is left queued to cancel.
                if (next >= chunks.Count) { reset(); return; }
                activeChunk = next;
                render();
                speak(next);
            }));
        }

        /// <summary>
        /// Cancels any queued slices and returns to idle. The idle state and the cleared prompt make the
        /// completion handler ignore the events of the cancelled slices. A paused synthesizer is resumed
        /// first so that the cancellation takes effect.
        /// </summary>
        public void stop()
        {
            // The engine is cancelled only for an active session; stopping while idle just
            // redraws.
            bool wasActive = state != ReaderState.Idle;
            state = ReaderState.Idle;
            activeChunk = -1;
            currentPrompt = null;
            if (synth != null && wasActive)
            {
                try
                {
                    if (synth.State == SynthesizerState.Paused) synth.Resume();
                    synth.SpeakAsyncCancelAll();
                }
                catch { }
            }
            render();
        }

        /// <summary>
        /// Unlike stop, reset leaves the engine alone; it is used when speech has already finished
        /// or failed.
        /// </summary>
        private void reset()
        {
            state = ReaderState.Idle;
            activeChunk = -1;
            currentPrompt = null;
            render();
        }

        /// <summary>Stops and releases the engine when the control is unloaded.</summary>
        private void shutdown()
        {
            stop();
            // The handler is detached and the engine disposed; a later play builds a fresh engine
            // through ensureSynth.
            if (synth == null) return;
            synth.SpeakCompleted -= Synth_SpeakCompleted;
            try { synth.Dispose(); } catch { }
            synth = null;
        }

        private void render()
        {
            bool active = state != ReaderState.Idle;
            btnToggle.IsEnabled = available;
            btnStop.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
            string tip;
            switch (state)
            {
                case ReaderState.Playing:
                    toggleIcon.Kind = PackIconKind.Pause;
                    // The tooltip counts from 1, so activeChunk 0 of 4 slices reads "chunk 1 of
                    // 4".
                    tip = string.Format("Pause reading, chunk {0} of {1}", activeChunk + 1, chunks.Count);
                    break;
                case ReaderState.Paused:
                    toggleIcon.Kind = PackIconKind.Play;
                    tip = string.Format("Resume reading, chunk {0} of {1}", activeChunk + 1, chunks.Count);
                    break;
                default:
                    toggleIcon.Kind = PackIconKind.TextToSpeech;
                    // When idle, the tooltip is the host's label, or an unavailable notice once
                    // available is false.
                    tip = available ? label : "Read aloud is unavailable on this device";
                    break;
            }
            btnToggle.ToolTip = tip;
            // The accessible name follows the tooltip, so screen readers hear the action the next
            // click will take.
            System.Windows.Automation.AutomationProperties.SetName(btnToggle, tip);
            tbStatus.Visibility = showStatus && active ? Visibility.Visible : Visibility.Collapsed;
            tbStatus.Text = active
                ? string.Format("{0} {1} of {2}", state == ReaderState.Paused ? "Paused" : "Reading", activeChunk + 1, chunks.Count)
                : "";
            // The host receives the current slice text, or null when idle; the bounds check keeps
            // a stale index from throwing.
            if (phraseChanged != null)
                phraseChanged(active && activeChunk >= 0 && activeChunk < chunks.Count ? chunks[activeChunk] : null);
        }
    }
}
