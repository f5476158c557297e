#define DEBUG_AGENT

using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using Microsoft.Phone.Scheduler;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using System.Linq;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.IO;

namespace ScheduledTaskAgent1
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        private static volatile bool _classInitialized;

        /// <remarks>
        /// ScheduledAgent constructor, initializes the UnhandledException handler
        /// </remarks>
        public ScheduledAgent()
        {
            // The handler is hooked only once per process, even when the agent is constructed
            // again.
            if (!_classInitialized)
            {
                _classInitialized = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

       public IsolatedStorageSettings preferencias = IsolatedStorageSettings.ApplicationSettings;

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Agent that runs a scheduled task
        /// </summary>
        /// <param name="task">
        /// The invoked task
        /// </param>
        /// <remarks>
        /// This method is called when a periodic or resource intensive task is invoked
        /// </remarks>
        protected override void OnInvoke(ScheduledTask task)
        {

            // Define a standard tile with data you want to show.
            var data = new StandardTileData
            {
                BackgroundImage = UpdateImage(),
                Title = " "
            };
            
            // Matches only the pinned secondary tile whose link carries "/MainPage.xaml?ID="; when
            // none is pinned nothing is updated.
            ShellTile TileToFind = ShellTile.ActiveTiles.FirstOrDefault(tile => tile.NavigationUri.ToString().Contains("/MainPage.xaml?ID="));
            if (TileToFind != null)
            {
                TileToFind.Update(data);
            }            

            
            // Signals completion to the scheduler once the tile shows today's image.
            NotifyComplete();
            
        }

        private Color getColorTile()
        {
            
            // Throws if "date" was never saved; a start date later than now gives negative days,
            // matching no range below.
            TimeSpan difference = DateTime.Now - Convert.ToDateTime(preferencias["date"]);

            int days = difference.Days;
            int DayCycle = 0;

            if(days < 28)
            {
                DayCycle = (days + 1);
            }
            else
            {
                // Wraps into 1..28 every 28 days; for example day 30 gives (30 % 28) + 1 = 3.
                // Negative days fall through to the default colour.
                DayCycle =( (days) % 28) + 1;
            }

            //AJUSTAR EL COLOR SEGUN EL DIA.
            if (DayCycle >= 1 && DayCycle <= 5)  //día del músculo
            {

                return Color.FromArgb(255, 216, 36, 36);
                

            }

            //proteinico
            if (DayCycle >= 6 && DayCycle <= 8) //día del proteinico
            {
                return Color.FromArgb(255, 36, 216, 36 );
            }

            //preparacion
            if (DayCycle >= 9 && DayCycle <= 10) //día de la preparacion
            {

                return Color.FromArgb(255, 210, 216, 36);
                
            }

            //sesion
            if (DayCycle >= 11 && DayCycle <= 16) //día de la sesion
            {

                return Color.FromArgb(255, 255, 233, 0);
  
            }

            //preparacion
            if (DayCycle >= 17  && DayCycle <= 21) { //día de la preparacion

                return Color.FromArgb(255, 210, 216, 36);
            }

            //proteinico
            if (DayCycle >= 22 && DayCycle <= 28) //día del proteinico
            {

                return Color.FromArgb(255, 36, 216, 36);
            }

            // Reached only for a negative day count; the default Color is fully transparent black.
            return new Color();
        }

        private Uri UpdateImage()
        {

            // Bitmap creation and drawing must run on the UI thread, so the whole render is queued
            // there and this method waits until it has written the image.
            var written = new System.Threading.ManualResetEvent(false);
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {

                //size of tile for Standard Tile
                var image = new WriteableBitmap(173, 173);

                Color tileColor = getColorTile();

                // Premultiplies each channel by alpha, as WriteableBitmap pixels expect; with
                // alpha 255 the channels stay unchanged.
                double aScale = tileColor.A / 255.0;
                int pixelColor = tileColor.A << 24 |
                                 ((byte)(tileColor.R * aScale)) << 16 |
                                 ((byte)(tileColor.G * aScale)) << 8 |
                                 ((byte)(tileColor.B * aScale));


                for (int i = 0; i < image.Pixels.Length; i++)
                    image.Pixels[i] = pixelColor;
            

                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string fileName = "/Shared/ShellContent/tile.jpg";
                    if (!isf.DirectoryExists("/Shared/ShellContent"))
                    {
                        isf.CreateDirectory("/Shared/ShellContent");
                    }
                    // Create truncates the old file, so it holds only the new image.
                    using (var stream = isf.OpenFile(fileName, FileMode.Create))
                    {

                        image.SaveJpeg(stream, 173, 173, 0, 100);

                    }
                }
                written.Set();
            });
            written.WaitOne();
            return new Uri("isostore:/Shared/ShellContent/tile.jpg", UriKind.Absolute);
        }
        
    }
}
