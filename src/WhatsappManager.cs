/*
 * Entry point for the device's WhatsApp data. It owns the thread list and the running maximum
 * thread and message ids; record constructors raise these maximums and the Add methods increment
 * them to number new entries.
 */
namespace ZALRELIN.Device.Android.Broken {
    internal class WhatsappManager : IWhatsappManager {

        private BrokenDevice device;
        private WhatsappThreadList threads;
        internal int maxThreadId;
        internal int maxMsgId;
        public WhatsappManager(BrokenDevice device) {
            this.device = device;
            this.threads = new WhatsappThreadList(this);
        }

        IMsgThreadList IMsgResManager.Threads {
            get { return this.threads; }
        }

        public WhatsappThreadList Threads {
            get {
                return this.threads;
            }
        }

        /// <summary>
        /// Uses the cached count while the stat item is clean. Once it is dirtied, the count is
        /// summed over the messages of all threads, but only when the thread list has finished
        /// loading; otherwise the result is 0.
        /// </summary>
        public int MsgCount {
            get {
                if (!threads.StatItem.IsDirtied) {
                    return threads.StatItem.Count;
                }
                else {
                    int count = 0;
                    if (threads.SyncState == SyncState.Complete) {
                        foreach (WhatsappThread thread in this.threads) {
                            count += thread.Items.Count;
                        }
                    }
                    return count;
                }
            }
        }

        public BrokenDevice Device {
            get {
                return this.device;
            }
        }
    }
}
