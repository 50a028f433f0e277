/*
 * The program's start: one running copy per app, a deep-link argument handed to the running copy
 * or kept for MainWindow.completeStartupNavigation, then the splash screen.
 */
using System.Linq;
using System.Windows;
using DalveRix.Action;
using MireLio.Util;
using MireLio.Util.DeepLink;

namespace DalveRix
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string scheme = KStrings.DEEP_LINK_SCHEME;
            string arg = e.Args.FirstOrDefault();
            // If another copy already holds the instance lock, its argument is forwarded (null
            // when there were no arguments) and this copy quits before showing any window.
            if (!SingleInstanceService.acquire(scheme))
            {
                SingleInstanceService.sendToRunningInstance(arg);
                Shutdown();
                return;
            }
            DeepLinkProtocolRegistrar.ensureRegistered(scheme);
            // The reference can be null when there is no usable link, as the check on the
            // listener's result below also allows for.
            DeepLinkState.pendingReference = DeepLinkUriParser.extractExamReference(scheme, arg);
            SingleInstanceService.startListening(message =>
            {
                string reference = DeepLinkUriParser.extractExamReference(scheme, message);
                if (reference != null)
                    Dispatcher.BeginInvoke(new System.Action(() => DeepLinkExamLauncher.run(reference)));
            });
            new MireLio.Views.SplashScreen().Show();
        }
    }
}
