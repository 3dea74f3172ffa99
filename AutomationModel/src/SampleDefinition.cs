using System;
using System.Collections.Generic;
using System.Linq;
using AutomationModel.Models;
using WELRORA.CondorSigma;

namespace AutomationModel
{
    /// <summary>
    /// A sample definition of the running automation: the method and form that new samples use,
    /// the options applied when a sample is closed, and the samples that are open for it, each
    /// with its own last sequence number. Inside a matrix every cell has its own sample: the
    /// current sample is the one at the current location, otherwise the one started last.
    /// </summary>
    public class SampleDefinition
    {
        private readonly List<SampleNumberMatrixLocationModel> _samples = new List<SampleNumberMatrixLocationModel>();

        /// <summary>
        /// The current matrix location (x, y), set by the matrix and by a new sample. Closing
        /// samples keeps it, so a sample that replaces a full one starts at the same location.
        /// </summary>
        private Tuple<int?, int?> _location;

        public int DefinitionNr { get; set; }
        public IMethod Method { get; set; }
        public int? FormNr { get; set; }
        public long? DefaultResultCodeNr { get; set; }
        public double? ForceRange { get; set; }
        public bool FixedSampleSize { get; set; }
        public int SampleSize { get; set; }

        /// <summary>
        /// Extra text passed to the new-sample form, for example the matrix cell the sample belongs to.
        /// </summary>
        public string SampleDefinitionInformation { get; set; }

        public GradingRunSettings GradingRunForAutomation { get; set; }
        public bool PerformAutoGradingWhenClosed { get; set; }
        public bool PerformPictureRunWhenClosed { get; set; }
        public PictureRunSettings PictureRunSettings { get; set; }
        public bool ShowGradingOverViewWhenClosed { get; set; }
        public bool Offline { get; set; }

        /// <summary>
        /// Registers a started sample and makes it the current one. A sample number that is already
        /// open keeps its sequence number and only gets the new location.
        /// </summary>
        public void AddSampleNr(int sampleNr, int? locationX, int? locationY)
        {
            var sample = Find(sampleNr);
            if (sample == null)
            {
                sample = new SampleNumberMatrixLocationModel { SampleNr = sampleNr };
            }
            else
            {
                _samples.Remove(sample);
            }
            sample.LocationX = locationX;
            sample.LocationY = locationY;
            _samples.Add(sample);
            _location = locationX.HasValue || locationY.HasValue ? Tuple.Create(locationX, locationY) : null;
        }

        /// <summary>
        /// Makes the sample of this matrix cell the current one.
        /// </summary>
        public void SetLocation(int locationX, int locationY) => _location = Tuple.Create<int?, int?>(locationX, locationY);

        /// <summary>
        /// The current sample number, or 0 when no sample is open.
        /// </summary>
        public int GetCurrentSampleNr() => CurrentSample()?.SampleNr ?? 0;

        public List<int> GetSampleNumbers() => _samples.Select(s => s.SampleNr).ToList();

        public int CountSampleNumbers() => _samples.Count;

        /// <summary>
        /// The last sequence number used in the sample, or 0 when it is not open.
        /// </summary>
        public int CurrentSequenceNrForSampleNr(int sampleNr) => Find(sampleNr)?.LastSequenceNr ?? 0;

        public void IncrementLastSequenceNumberForSampleNr(int sampleNr)
        {
            var sample = Find(sampleNr);
            if (sample != null)
            {
                sample.LastSequenceNr++;
            }
        }

        public void DecrementLastSequenceNumberForSampleNr(int sampleNr)
        {
            var sample = Find(sampleNr);
            if (sample != null && sample.LastSequenceNr > 0)
            {
                sample.LastSequenceNr--;
            }
        }

        public void ResetLastSequenceNumbers() => _samples.ForEach(s => s.LastSequenceNr = 0);

        public void ClearSampleNumbers() => _samples.Clear();

        /// <summary>
        /// Forgets the current sample (the samples of other cells stay open).
        /// </summary>
        public void ClearCurrentSampleNr() => _samples.Remove(CurrentSample());

        /// <summary>
        /// The current matrix location (x, y), or null outside a matrix.
        /// </summary>
        public Tuple<int?, int?> GetLocation() => _location;

        public bool HasLocation() => _location != null;

        private SampleNumberMatrixLocationModel CurrentSample()
        {
            var atLocation = _location == null ? null : _samples.LastOrDefault(s => s.LocationX == _location.Item1 && s.LocationY == _location.Item2);
            return atLocation ?? _samples.LastOrDefault();
        }

        private SampleNumberMatrixLocationModel Find(int sampleNr) => _samples.FirstOrDefault(s => s.SampleNr == sampleNr);
    }
}
