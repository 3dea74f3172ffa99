using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Shows the pictures taken for one measurement: the files in the picture folder whose name is
    /// the measurement's picture name, with or without additional information after it.
    /// </summary>
    public partial class UserControlMeasurementImages : UserControl, ICanSelectMeasurementImage
    {
        public UserControlMeasurementImages(MEAS_Measurements measurement)
        {
            InitializeComponent();
            if (measurement != null)
            {
                var machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
                textTitle.Text = String.Format(CondorSigma.Resources.F2_Pictures_for_measurement_nr_of_sample_nr, measurement.MEAS_MeasurementNr, measurement.MEAS_SampleNr);
                listImages.ItemsSource = FindPictures(machineParameters.PictureDir, measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr, machineParameters.GetPictureExtension());
                if (listImages.Items.Count > 0)
                {
                    listImages.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// The pictures of a measurement, oldest first. <see cref="BaseMeasurement.MeasurementName"/>
        /// is the start of every picture name of the measurement; a digit after it would make it
        /// another measurement's name.
        /// </summary>
        public static List<FileInfo> FindPictures(string pictureDir, int sampleNr, int measurementNr, string extension)
        {
            if (String.IsNullOrEmpty(pictureDir) || !Directory.Exists(pictureDir))
            {
                return new List<FileInfo>();
            }
            string baseName = BaseMeasurement.MeasurementName(sampleNr, measurementNr);
            return new DirectoryInfo(pictureDir).GetFiles(baseName + "*." + extension)
                .Where(f => f.Name.Length == baseName.Length + 1 + extension.Length || !Char.IsDigit(f.Name[baseName.Length]))
                .OrderBy(f => f.CreationTime)
                .ToList();
        }

        /// <summary>
        /// The full path of the picture selected; null when there is none.
        /// </summary>
        public string SelectedImage()
        {
            return (listImages.SelectedItem as FileInfo)?.FullName;
        }

        private void ListImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            imageSelected.Source = null;
            string path = SelectedImage();
            if (path != null && File.Exists(path))
            {
                try
                {
                    // Loaded at once so the file is not kept open (a new picture may replace it).
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(path);
                    bitmap.EndInit();
                    imageSelected.Source = bitmap;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }
    }
}
