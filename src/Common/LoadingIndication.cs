/*
 * Animates one ribbon button while work runs, then restores its look. Start saves the button's
 * image list, image and caption, swaps in the loading images and starts a 275 ms timer that steps
 * through images 0 to 7. UpdateCaption only changes the stored text; the next tick copies it to
 * the button. Stop restores the saved state and clears the button, which is also what IsLoading
 * checks.
 */
using System.Timers;
using System.Windows.Forms;
using AddinExpress.MSO;
using NLog;

namespace BellaTro.Ribbon.Common
{
    internal class LoadingIndication
    {
        private const int FirstLoadingIndicationImage = 0;
        private const int LastLoadingIndicationImage = 7;
        private static readonly Logger MyLogger = LogManager.GetCurrentClassLogger();
        private string _initialButtonCaption;
        private string _loadingCaption;
        private int _initialButtonImage;
        private ImageList _initialButtonImageList;
        private ADXRibbonButton _ribbonButton;
        private System.Timers.Timer _timer;

        public bool IsLoading()
        {
            return _ribbonButton != null;
        }

        public void UpdateCaption(string caption)
        {
            _loadingCaption = caption;
        }

        public void Start(ADXRibbonButton ribbonButton, string loadingCaption)
        {
            if (IsLoading())
            {
                // A second Start restores the first button before taking over.
                MyLogger.Warn($"Should not start loading {ribbonButton.Caption} when {_ribbonButton.Caption} has not yet finished!");
                // The earlier button gets its own look back, and its timer stops.
                Stop();
            }

            _ribbonButton = ribbonButton;
            _loadingCaption = loadingCaption;

            _initialButtonImageList = _ribbonButton.ImageList;
            _initialButtonImage = _ribbonButton.Image;
            _initialButtonCaption = _ribbonButton.Caption;

            _ribbonButton.Image = FirstLoadingIndicationImage;
            _ribbonButton.ImageList = AddinModule.CurrentInstance.LoadingImageList;
            _ribbonButton.Caption = loadingCaption;

            StartTimer();
        }

        public void Stop()
        {
            if (!IsLoading())
            {
                return;
            }

            StopTimer();

            // The index is reset to 0 before the original image list is put back, then the saved
            // index is applied.
            _ribbonButton.Image = 0;
            _ribbonButton.ImageList = _initialButtonImageList;
            _ribbonButton.Image = _initialButtonImage;
            _ribbonButton.Caption = _initialButtonCaption;

            _ribbonButton = null;
        }

        private void StartTimer()
        {
            // System.Timers.Timer raises Elapsed on a pool thread, not the UI thread.
            _timer = new System.Timers.Timer(275);
            _timer.Elapsed += UpdateImageAndCaption;
            _timer.Enabled = true;
        }

        private void StopTimer()
        {
            if (_timer == null)
            {
                return;
            }

            _timer.Elapsed -= UpdateImageAndCaption;
            _timer.Enabled = false;
            _timer = null;
        }

        private void UpdateImageAndCaption(object sender, ElapsedEventArgs e)
        {
            var nextImage = _ribbonButton.Image + 1;
            // Wraps after the last image: 7 + 1 = 8, and 8 % 8 = 0.
            _ribbonButton.Image = nextImage % (LastLoadingIndicationImage + 1);
            _ribbonButton.Caption = _loadingCaption;
        }
    }
}
