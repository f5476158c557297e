/*
 * Tracks one stored start date and shows, for today, its place in a repeating 28-day cycle along
 * with a risk label and a coloured band. The date lives in application settings under the key
 * "date", where an empty string means none is set. The constructor, the date picker and the reset
 * path each switch the page between the picker view and the result view according to that value.
 * Pinning writes a solid-colour JPEG for a start tile, creates the tile and schedules a periodic
 * agent, and reset deletes the tile and removes the agent again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Linq;
using Microsoft.Phone.Scheduler;

namespace MyGirl
{
    public partial class MainPage : PhoneApplicationPage
    {

        /// <summary>
        /// Holds the last task found or created by StartPeriodicAgent; periodicTaskName is the
        /// single name used to find, add and remove that task.
        /// </summary>
        PeriodicTask periodicTask;
        string periodicTaskName = "PeriodicAgent";

        /// <summary>
        /// The "date" entry holds either an empty string or the chosen DateTime, and every method
        /// below reads it through this field.
        /// </summary>
        public IsolatedStorageSettings preferencias = IsolatedStorageSettings.ApplicationSettings;

        // Constructor
        public MainPage()
        {
            InitializeComponent();

            // Seeds the key with an empty string on first run so that the indexer reads below
            // always find it.
            if (!preferencias.Contains("date"))
            {
                preferencias.Add("date", "");
            }

            // A stored start date later than now is discarded, so the user must pick again. The
            // empty-string test comes first so that Convert.ToDateTime never sees the empty value.
            if (preferencias["date"].ToString() != "" && Convert.ToDateTime(preferencias["date"]) > DateTime.Now)
            {
                MessageBox.Show("Please select a new date", "Date Error", MessageBoxButton.OK);
                preferencias["date"] = "";
            }

            // With no date, only the picker view stays visible; otherwise the picker is hidden and
            // the day and risk are computed.
            if (preferencias["date"].ToString() == "")
            {
                StackPanelDay.Visibility = Visibility.Collapsed;
                StackPanelRisk.Visibility = Visibility.Collapsed;
                buttonReset.Visibility = Visibility.Collapsed;
                buttonTile.Visibility = Visibility.Collapsed;
            }
            else
            {
                StackPanelSelect.Visibility = Visibility.Collapsed;
                datePicker1.Visibility = Visibility.Collapsed;
                buttonHelp.Visibility = Visibility.Collapsed;

                inicializaDatos();

                // Tiles created by buttonTile_Click carry this URI prefix, so finding one means a
                // tile is already pinned and the pin button is hidden.
                ShellTile myTile = ShellTile.ActiveTiles.FirstOrDefault(tile => tile.NavigationUri.ToString().Contains("/MainPage.xaml?ID="));
                if (myTile != null)
                {
                    buttonTile.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Version 1.0, 2012\nBy Jordan Vale\njordan.vale@mail.example\n\nThis app is only for entertainment",
                "MY GIRL", MessageBoxButton.OK);
        }

        /// <summary>
        /// After confirmation, clears the date back to the empty string, restores the picker view,
        /// deletes any pinned tile and removes the background agent. Returns at once when no date
        /// is set, so there is nothing to clear.
        /// </summary>
        private void ApplicationBarMenuItem_Click_1(object sender, EventArgs e)
        {
            if (preferencias["date"].ToString() == "")
            {
                return;
            }

            if (MessageBox.Show("Are you sure you want to delete the current data?", "Warning",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                preferencias["date"] = "";
                StackPanelDay.Visibility = Visibility.Collapsed;
                StackPanelRisk.Visibility = Visibility.Collapsed;
                buttonReset.Visibility = Visibility.Collapsed;
                buttonTile.Visibility = Visibility.Collapsed;

                StackPanelSelect.Visibility = Visibility.Visible;
                datePicker1.Visibility = Visibility.Visible;
                buttonHelp.Visibility = Visibility.Visible;

                ShellTile myTile = ShellTile.ActiveTiles.FirstOrDefault(tile => tile.NavigationUri.ToString().Contains("/MainPage.xaml?ID="));
                if (myTile != null)
                {
                    myTile.Delete();
                }

                RemoveAgent(periodicTaskName);
            }
        }

        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("The start date is the first day of her last period", "Help", MessageBoxButton.OK);
        }

        /// <summary>
        /// Rejects a future date without saving it; otherwise stores the picked value, fills in day
        /// and risk, then swaps to the result view.
        /// </summary>
        private void datePicker1_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            if (datePicker1.Value > DateTime.Now)
            {
                MessageBox.Show("You can't select future dates", "Error", MessageBoxButton.OK);
                return;
            }

            preferencias["date"] = datePicker1.Value;

            inicializaDatos();

            StackPanelSelect.Visibility = Visibility.Collapsed;
            datePicker1.Visibility = Visibility.Collapsed;
            buttonHelp.Visibility = Visibility.Collapsed;

            StackPanelDay.Visibility = Visibility.Visible;
            StackPanelRisk.Visibility = Visibility.Visible;
            buttonReset.Visibility = Visibility.Visible;
            buttonTile.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reuses the menu handler, which ignores its arguments, so the button and the menu item
        /// share the same confirmation and cleanup.
        /// </summary>
        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            ApplicationBarMenuItem_Click_1(null, null);
        }

        /// <summary>
        /// Hides the pin button, renders today's band colour into a 173x173 tile image, pins a tile
        /// that opens this page and schedules the periodic agent.
        /// </summary>
        private void buttonTile_Click(object sender, RoutedEventArgs e)
        {
            buttonTile.Visibility = Visibility.Collapsed;

            WriteableBitmap bitmap = new WriteableBitmap(173, 173);
            Color color = getColorTile();
            double a = color.A / 255.0;
            // Packs the colour into a premultiplied ARGB int as WriteableBitmap.Pixels expects,
            // scaling each channel by alpha/255. For the opaque colour (255, 216, 36, 36), a is 1
            // and colorInt is 0xFFD82424.
            int colorInt = color.A << 24 | (byte)(color.R * a) << 16 | (byte)(color.G * a) << 8 | (byte)(color.B * a);

            for (int i = 0; i < bitmap.Pixels.Length; ++i)
                bitmap.Pixels[i] = colorInt;

            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();
            // Tile images from isolated storage are read from /Shared/ShellContent, so the folder
            // is created if missing and the file is overwritten on every pin.
            string fileName = "/Shared/ShellContent/tile.jpg";
            if (!appStorage.DirectoryExists("/Shared/ShellContent"))
                appStorage.CreateDirectory("/Shared/ShellContent");
            using (IsolatedStorageFileStream imageStream = appStorage.OpenFile(fileName, System.IO.FileMode.Create))
            {
                bitmap.SaveJpeg(imageStream, 173, 173, 0, 100);
            }

            var tileData = new StandardTileData
            {
                Title = " ",
                BackgroundImage = new Uri("isostore:" + fileName, UriKind.Absolute)
            };

            // The URI gets a random ID from 1 to 99999 after the prefix that the constructor and
            // the reset path search for; the Random is seeded from the current millisecond.
            ShellTile.Create(new Uri("/MainPage.xaml?ID=" + new Random((DateTime.Now).Millisecond).Next(1, 100000).ToString(), UriKind.Relative), tileData);

            StartPeriodicAgent();
        }

        /// <summary>
        /// Computes the cycle day from the whole days elapsed since the stored date, then sets the
        /// day text, risk label and panel colour. Days fold into 1 to 28: 0 days gives day 1, 27
        /// gives 28, and 30 gives 30 % 28 + 1 = 3, which falls in the Period band.
        /// </summary>
        private void inicializaDatos()
        {
            
            TimeSpan difference = DateTime.Now - Convert.ToDateTime(preferencias["date"]);
            int days = difference.Days;
            int dayCycle = 0;

            if (days < 28)
            {
                dayCycle = days + 1;
            }
            else
            {
                dayCycle = (days % 28) + 1; 
            }

            textBlockDay.Text = dayCycle.ToString();

            // Bands are 1–5 Period, 6–8 Low, 9–10 Mild, 11–16 High, 17–21 Mild and 22–28 Low;
            // getColorTile repeats the same bands and colours for the tile.
            if (dayCycle >= 1 && dayCycle <= 5)
            {
                textBlockRisk.Text = "Period";
                StackPanelRisk.Background = new SolidColorBrush(Color.FromArgb(255, 216, 36, 36));
            }
            else if (dayCycle >= 6 && dayCycle <= 8)
            {
                textBlockRisk.Text = "Low";
                StackPanelRisk.Background = new SolidColorBrush(Color.FromArgb(255, 36, 216, 36));
            }
            else if (dayCycle >= 9 && dayCycle <= 10)
            {
                textBlockRisk.Text = "Mild";
                StackPanelRisk.Background = new SolidColorBrush(Color.FromArgb(255, 210, 216, 36));
            }
            else if (dayCycle >= 11 && dayCycle <= 16)
            {
                textBlockRisk.Text = "High";
                StackPanelRisk.Background = new SolidColorBrush(Color.FromArgb(255, 255, 233, 0));
            }
            else if(dayCycle >= 17 && dayCycle <= 21)
            {
                textBlockRisk.Text = "Mild";
                StackPanelRisk.Background = new SolidColorBrush(Color.FromArgb(255, 210, 216, 36));
            }
            else if(dayCycle >= 22 && dayCycle <= 28)
            {
                textBlockRisk.Text = "Low";
                StackPanelRisk.Background = new SolidColorBrush(Color.FromArgb(255, 36, 216, 36));
            }

        }

        /// <summary>
        /// Uses the same day arithmetic and bands as inicializaDatos, so the tile colour matches
        /// the risk panel shown on the page.
        /// </summary>
        private Color getColorTile()
        {
            TimeSpan difference = DateTime.Now - Convert.ToDateTime(preferencias["date"]);
            int days = difference.Days;
            int dayCycle = 0;

            if (days < 28)
            {
                dayCycle = days + 1;
            }
            else
            {
                dayCycle = (days % 28) + 1;
            }

            if (dayCycle >= 1 && dayCycle <= 5)
            {
                return Color.FromArgb(255, 216, 36, 36);
            }
            else if (dayCycle >= 6 && dayCycle <= 8)
            {
                return Color.FromArgb(255, 36, 216, 36);
            }
            else if (dayCycle >= 9 && dayCycle <= 10)
            {
                return Color.FromArgb(255, 210, 216, 36);
            }
            else if (dayCycle >= 11 && dayCycle <= 16)
            {
                return Color.FromArgb(255, 255, 233, 0);
            }
            else if (dayCycle >= 17 && dayCycle <= 21)
            {
                return Color.FromArgb(255, 210, 216, 36);
            }
            else if (dayCycle >= 22 && dayCycle <= 28)
            {
                return Color.FromArgb(255, 36, 216, 36);
            }

            // Reached only when dayCycle matches no band; the default Color has every channel at
            // zero, which gives a colorInt of 0.
            return new Color();
        }

        /// <summary>
        /// Renders the same solid-colour tile image as buttonTile_Click and returns its isostore
        /// URI for use as a tile background.
        /// </summary>
        private Uri UpdateImage()
        {
            WriteableBitmap bitmap = new WriteableBitmap(173, 173);
            Color color = getColorTile();
            double a = color.A / 255.0;
            int colorInt = color.A << 24 | (byte)(color.R * a) << 16 | (byte)(color.G * a) << 8 | (byte)(color.B * a);

            for (int i = 0; i < bitmap.Pixels.Length; ++i)
                bitmap.Pixels[i] = colorInt;

            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();
            string fileName = "/Shared/ShellContent/tile.jpg";
            if (!appStorage.DirectoryExists("/Shared/ShellContent"))
                appStorage.CreateDirectory("/Shared/ShellContent");
            using (IsolatedStorageFileStream imageStream = appStorage.OpenFile(fileName, System.IO.FileMode.Create))
            {
                bitmap.SaveJpeg(imageStream, 173, 173, 0, 100);
            }

            return new Uri("isostore:" + fileName, UriKind.Absolute);
        }

        /// <summary>
        /// Replaces any scheduled agent of this name with a fresh one, so repeated pins leave only
        /// one task registered under periodicTaskName.
        /// </summary>
        private void StartPeriodicAgent()
        {
            // Obtain a reference to any existing task that is already scheduled
            periodicTask = ScheduledActionService.Find(periodicTaskName) as PeriodicTask;

            // If an existing task is found, remove it
            if (periodicTask != null)
            {
                RemoveAgent(periodicTaskName);
            }

            // Create a new task.
            periodicTask = new PeriodicTask(periodicTaskName);

            // Description is required.
            periodicTask.Description = "Update your tile every day with a new risk color";

            // Add the task to schedule it
            try
            {
                // Add throws InvalidOperationException both when the user has disabled background
                // agents and when the device limit is reached; the two cases are told apart by the
                // message text.
                ScheduledActionService.Add(periodicTask);
            }
            // Handle exceptions that could be thrown.
            catch (InvalidOperationException exception)
            {
                // When the agent is disabled in Application Settings, this exception gets hit.  Check for it's presence and let the user know how to re-enable
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                    MessageBox.Show("Background agents for this application have been disabled by the user.");
                }

                if (exception.Message.Contains("BNS Error: The maximum number of ScheduledActions of this type have already been added."))
                {
                    // No user action required.  The system prompts the user when the hard limit of periodic tasks has been reached.
                }
            }
            catch (SchedulerServiceException)
            {
                // No user action required.
            }
        }

        /// <summary>
        /// Removes the named scheduled action and swallows any exception, so the reset path can
        /// call it whether or not an agent was ever added.
        /// </summary>
        private void RemoveAgent(string name)
        {
            try
            {
                ScheduledActionService.Remove(name);
            }
            catch (Exception)
            {
            }
        }

    }
}
