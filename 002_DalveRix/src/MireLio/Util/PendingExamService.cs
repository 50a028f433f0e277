/*
 * Keeps one saved unfinished timed exam per active user in the settings store, under a key scoped
 * by the user service. save serialises the session on a worker task. Calls that arrive while a
 * save is running only set a flag, which makes the running loop write once more. getPending,
 * hasPending and remove read or drop that same entry.
 */
using MireLio.Model.Exam;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using MireLio.Util.Users;
using System.Threading.Tasks;

namespace MireLio.Util {
    public class PendingExamService {
        private const string KEY_PENDING_EXAM = "pending_exam";
        private static PendingExamService instance;
        private readonly Settings settings;
        private readonly object saveLock = new object();
        private bool isSaving;
        private bool saveRequestedAgain;
        private readonly object writeLock = new object();
        private bool removedSinceSave;

        public static PendingExamService getInstance() {
            if (instance == null)
                instance = new PendingExamService();
            return instance;
        }

        private PendingExamService() {
            this.settings = Settings.getInstance();
        }

        private string key() {
            return ActiveUserService.getInstance().userKey(KEY_PENDING_EXAM);
        }

        /// <summary>
        /// Saves the running timed exam so it can be restored later.
        /// Serialisation and disk I/O run off the UI thread; repeated requests are coalesced.
        /// </summary>
        public void save(ExamSession examSession) {
            // Sessions without a timer, or marked as not savable, are never stored.
            if (examSession == null || !examSession.useTimer || !examSession.canSave)
                return;

            // isSaving and saveRequestedAgain change only under saveLock, so at most one SaveLoop
            // runs at a time.
            lock (saveLock) {
                removedSinceSave = false;
                if (isSaving) {
                    saveRequestedAgain = true;
                    return;
                }
                isSaving = true;
            }

            Task.Run(() => SaveLoop(examSession));
        }

        private void SaveLoop(ExamSession examSession) {
            // The flag is cleared before writing, so a request that arrives mid-write triggers
            // another pass; each pass serialises the session given to the call that started the
            // loop.
            do {
                lock (saveLock) {
                    saveRequestedAgain = false;
                }

                lock (writeLock) {
                    bool skip;
                    lock (saveLock) {
                        skip = removedSinceSave;
                    }
                    if (!skip) {
                        try {
                            string json = JsonConvert.SerializeObject(examSession);
                            settings.setValueAndSave(key(), JObject.Parse(json));
                        } catch (Exception ex) {
                            Helpers.log("PendingExamService.save() error: " + ex.Message, false);
                        }
                    }
                }
            } while (ShouldSaveAgain());
        }

        private bool ShouldSaveAgain() {
            lock (saveLock) {
                if (saveRequestedAgain)
                    return true;

                // isSaving is cleared inside the same lock that checks the flag, so a concurrent
                // save either sets the flag in time or starts a new loop.
                isSaving = false;
                return false;
            }
        }

        public bool hasPending() {
            return settings.getSettingsData().ContainsKey(key());
        }

        public ExamSession getPending() {
            var data = settings.getSettingsData();
            if (!data.ContainsKey(key()))
                return null;
            // Returns null when the current user has no saved entry.
            return JsonConvert.DeserializeObject<ExamSession>(data[key()].ToString());
        }

        public void remove() {
            lock (writeLock) {
                lock (saveLock) {
                    removedSinceSave = true;
                    saveRequestedAgain = false;
                }
                var data = settings.getSettingsData();
                var k = key();
                if (data.ContainsKey(k)) {
                    data.Remove(k);
                    settings.saveSettings();
                }
            }
        }
    }
}
