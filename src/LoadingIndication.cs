/*
 * Animates a ribbon button while work runs. Start remembers the button's image and caption, shows
 * a loading caption, and starts a 300 ms timer whose ticks step the image through indexes 16 to
 * 19. Stop halts the timer and puts the saved image and caption back. Only one button is tracked
 * at a time, and IsLoading lets callers ask whether a given button is the one spinning.
 */
namespace BellaTro.Ribbon
{
    using System.Drawing;
    using System.Resources;
    using System.Timers;
    using System.Security.Principal;
    using System.Windows;
    using System.Windows.Forms;
    using System.Linq.Expressions;
    using AddinExpress.MSO;
    using XL = Microsoft.Office.Interop.Excel;

    using Ribbon.Session;
    class LoadingIndication
    {
        /// <summary>
        /// Both bounds are inclusive, so the animation shows images 16, 17, 18 and 19 before
        /// wrapping back to 16.
        /// </summary>
        private const int FirstLoadingIndicationImage = 16;
        private const int LastLoadingIndicationImage = 19;
        private ADXRibbonButton RibbonButton;
        private System.Timers.Timer Timer;
        private SessionManager _sessionManager;

        private int InitialButtonImage = -1;
        private string InitialButtonCaption = "";
        public bool IsSpinning = false;

        public LoadingIndication(SessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        public bool IsLoading(ADXRibbonButton ribbonButton)
        {
            return IsSpinning && RibbonButton == ribbonButton;
        }

        public void Start(ADXRibbonButton ribbonButton, string loadingCaption)
        {
            RibbonButton = ribbonButton;
            InitialButtonImage = RibbonButton.Image;
            InitialButtonCaption = RibbonButton.Caption;
            RibbonButton.Caption = loadingCaption;

            IsSpinning = true;

            StartTimer();
        } 

        public void Stop()
        {
            // Makes a second Stop, or a Stop without a Start, do nothing, so RibbonButton is
            // always set when the restore lines below run.
            if (!IsSpinning) { return; }

            StopTimer();

            RibbonButton.Image = InitialButtonImage;
            RibbonButton.Caption = InitialButtonCaption;
            RibbonButton = null;
            InitialButtonImage = -1;
            IsSpinning = false;
        }

        private void StartTimer()
        {
            // Elapsed is raised on a thread-pool thread, not the UI thread, every 300 ms until the
            // timer is disabled.
            Timer = new System.Timers.Timer(300);
            Timer.Elapsed += UpdateImage;
            Timer.Enabled = true;
        }

        private void StopTimer()
        {
            if (Timer == null) { return; }

            Timer.Elapsed -= UpdateImage;
            Timer.Enabled = false;
            Timer = null;
        }

        private void UpdateImage(object sender, ElapsedEventArgs e)
        {
            // Any image outside 16 to 18 jumps to 16, including 19 and the button's own starting
            // image; for example, 18 becomes 19 and then 19 wraps to 16.
            if (RibbonButton.Image >= FirstLoadingIndicationImage && RibbonButton.Image < LastLoadingIndicationImage)
            {
                RibbonButton.Image++;
            }
            else
            {
                RibbonButton.Image = FirstLoadingIndicationImage;
            }
        }
    }
}
