// Stand-in for the peripherals the main window composes through MEF: camera container, tweezers, stack light, buzzer, light curtain, barcode scanner and leadframe loader.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Offers one simulated USB camera that takes blank pictures.
    /// </summary>
    [Export(typeof(ICameraContainer))]
    public class SimulatedCameraContainer : ICameraContainer
    {
        private readonly List<ICameraApi> _cameras = new List<ICameraApi> { new SimulatedCamera("SIM-USB-CAM-1") };

        public List<ICameraApi> GetAllCameras()
        {
            return new List<ICameraApi>(_cameras);
        }
    }

    /// <summary>
    /// Offers one simulated tweezer.
    /// </summary>
    [Export(typeof(ITweezerContainer))]
    public class SimulatedTweezerContainer : ITweezerContainer
    {
        private readonly List<ITweezer> _tweezers = new List<ITweezer> { new SimulatedTweezer("SIM-TWZ-1") };

        public List<ITweezer> GetAll()
        {
            return new List<ITweezer>(_tweezers);
        }
    }

    /// <summary>
    /// A tweezer without firmware; it is ready as soon as it is initialised.
    /// </summary>
    public class SimulatedTweezer : ITweezer, IPeripheral
    {
        public SimulatedTweezer(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; }

        public string Name
        {
            get { return "Tweezer " + SerialNumber; }
        }

        public void Initialize(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("Tweezer");
            writer.WriteAttributeString("SerialNumber", SerialNumber);
            writer.WriteEndElement();
        }

        public UIElement GetOverView(Window owner)
        {
            return new TextBlock { Text = Name };
        }

        /// <summary>
        /// The simulated tweezer has no firmware to compare with the firmware directory.
        /// </summary>
        public void SanityCheck(string firmwareDirectory)
        {
        }
    }

    /// <summary>
    /// A stack light that logs the state it is set to.
    /// </summary>
    [Export(typeof(IStacklight))]
    public class SimulatedStacklight : IStacklight
    {
        public void SetState(IStacklightState state)
        {
            Trace.WriteLine($"Stack light: {state}.");
        }
    }

    /// <summary>
    /// A buzzer that logs how long it sounds.
    /// </summary>
    [Export(typeof(IBuzzer))]
    public class SimulatedBuzzer : IBuzzer
    {
        public void Buzz(double durationInSeconds)
        {
            Trace.WriteLine($"Buzzer: sounds for {Math.Max(0, durationInSeconds)} s.");
        }
    }

    /// <summary>
    /// A light curtain that is never interrupted.
    /// </summary>
    [Export(typeof(ILightCurtain))]
    public class SimulatedLightCurtain : IMockLightCurtain
    {
        public void TurnOn()
        {
            Trace.WriteLine("Light curtain: on.");
        }

        /// <summary>
        /// The simulated light curtain never fails to detect, so the callback is never called.
        /// </summary>
        public void Initialize(Action detectionFailed)
        {
        }

        public bool IsSafe()
        {
            return true;
        }
    }

    /// <summary>
    /// A barcode scanner on a fixed port.
    /// </summary>
    [Export(typeof(IBarcodeScanner))]
    public class SimulatedBarcodeScanner : IBarcodeScanner, ISupportsReportConfiguration, ISupportsSanityCheck
    {
        public string Port { get; } = "SIM";

        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("BarcodeScanner");
            writer.WriteAttributeString("Type", "Simulated");
            writer.WriteAttributeString("Port", Port);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Nothing can be wrong with the simulated scanner.
        /// </summary>
        public void SanityCheck()
        {
        }
    }

    /// <summary>
    /// A leadframe loader with a serial number whose configuration is its magazine slot count.
    /// </summary>
    [Export(typeof(ILeadframeLoader))]
    public class SimulatedLeadframeLoader : ILeadframeLoader, IHasSerialNumber, ISupportsBackup
    {
        public string SerialNumber { get; } = "SIM-LFL-1";

        public int MagazineSlots { get; } = new SimulatedTesterConfiguration().MagazineSlots;

        /// <summary>
        /// Writes the configuration to LeadframeLoader.config in the directory.
        /// </summary>
        public void BackupConfigToDirectory(string directory)
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "LeadframeLoader.config"), $"SerialNumber={SerialNumber}{Environment.NewLine}MagazineSlots={MagazineSlots}{Environment.NewLine}");
        }
    }
}
