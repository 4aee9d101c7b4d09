/*
 * Animates a ribbon button while work runs, by swapping in the add-in's loading image list and a
 * caption, then restoring the button's own image list, image and caption afterwards. Start saves
 * the originals and starts a timer that steps the image index; Stop undoes both. Each Start must
 * be paired with a Stop before the next Start, because Start overwrites the saved originals and
 * the tracked button.
 */
using AddinExpress.MSO;
using BellaTro.Ribbon.ExtensionMethods;
using System.Windows.Forms;

namespace BellaTro.Ribbon.ButtonFunctions
{
    internal class LoadingIndication
    {
        private const int FirstLoadingIndicationImage = 0;
        private const int LastLoadingIndicationImage = 7;
        private string _initialButtonCaption;
        private int _initialButtonImage;
        private ImageList _initialButtonImageList;
        private ADXRibbonButton _ribbonButton;
        private System.Timers.Timer _timer;

        /// <summary>
        /// True between Start and Stop; Stop does nothing while it is false.
        /// </summary>
        public bool IsSpinning;

        /// <summary>
        /// Lets a caller tell whether this particular button is the one showing the animation.
        /// </summary>
        public bool IsLoading(ADXRibbonButton ribbonButton)
        {
            return IsSpinning && _ribbonButton == ribbonButton;
        }

        public void Start(ADXRibbonButton ribbonButton, string loadingCaption)
        {
            _ribbonButton = ribbonButton;

            _initialButtonImageList = _ribbonButton.ImageList;
            _initialButtonImage = _ribbonButton.Image;
            _initialButtonCaption = _ribbonButton.Caption;

            // The frame index is set before the list is swapped, so the button begins on the first
            // loading frame.
            _ribbonButton.Image = FirstLoadingIndicationImage;
            _ribbonButton.ImageList = AddinModule.CurrentInstance.LoadingImageList;
            _ribbonButton.Caption = loadingCaption;
            IsSpinning = true;

            StartTimer();
        }
        
        public void Stop()
        {
            if (!IsSpinning)
            {
                return;
            }

            StopTimer();

            // The index drops to 0 before the original list returns, and only then is the saved
            // index put back.
            _ribbonButton.Image = FirstLoadingIndicationImage;
            _ribbonButton.ImageList = _initialButtonImageList;
            _ribbonButton.Image = _initialButtonImage;
            _ribbonButton.Caption = _initialButtonCaption;
            // With the button cleared, IsLoading returns false for every button until the next
            // Start.
            _ribbonButton = null;
            IsSpinning = false;
        }

        private void StartTimer()
        {
            // Ticks every 275 ms; with eight frames, one full turn takes 2.2 seconds.
            _timer = new System.Timers.Timer(275);
            _timer.Elapsed += UpdateImage;
            _timer.Enabled = true;
        }

        private void StopTimer()
        {
            if (_timer == null)
            {
                return;
            }

            // Unsubscribing and disabling stop further frame steps before the reference is
            // dropped.
            _timer.Elapsed -= UpdateImage;
            _timer.Enabled = false;
            _timer = null;
        }

        private void UpdateImage(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Indexes run 0 through 7 and wrap: from 7 the next value is (7 + 1) % 8 = 0.
            _ribbonButton.Image = (_ribbonButton.Image + 1) % (LastLoadingIndicationImage + 1);
        }
    }
}
