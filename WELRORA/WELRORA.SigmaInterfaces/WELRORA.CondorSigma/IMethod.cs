using System;
using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A test method: how a test is made, which results it gives and when they fail.
    /// </summary>
    public interface IMethod
    {
        string Name { get; }

        /// <summary>
        /// The method type (the class that implements the method).
        /// </summary>
        Type MethodType { get; }

        /// <summary>
        /// True when a sample must hold exactly SampleSize measurements.
        /// </summary>
        bool FixedSampleSize { get; }

        int SampleSize { get; }

        SPCWarnings SPCWarnings { get; }

        List<TestResultDefinition> TestResultDefinitions { get; }

        bool IsSensorAssemblySuitable(ISensorAssembly sensorAssembly);

        /// <summary>
        /// A measurement of this method without values, e.g. for a test that could not be made.
        /// </summary>
        IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset timestamp);

        /// <summary>
        /// Where the camera looks to take a picture of the tested spot of the measurement.
        /// </summary>
        Position GetPositionForMakingPicture(IMeasurement measurement, bool headMovesWithXAxis);

        /// <summary>
        /// True when the out-of-control action plan condition is met, so the sample is closed.
        /// </summary>
        bool OCAPConditionOkay();

        /// <summary>
        /// Told when a new sample is opened with this method.
        /// </summary>
        void NewSampleStarted();

        /// <summary>
        /// Puts the method's run-time parameters back to their stored values.
        /// </summary>
        void ResetParameters();

        /// <summary>
        /// A new method of this type with its example settings, to be stored as a new method.
        /// </summary>
        IMethod GetSampleMethod();
    }
}
