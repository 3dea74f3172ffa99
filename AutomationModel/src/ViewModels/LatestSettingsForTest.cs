/*
 * Two static holders keep the settings last used on a test-at-position entry and on a
 * test-image-processing entry, so that another entry of the same kind can start from them.
 * Remember copies an entry's fields into private static fields, and Restore copies them back onto
 * another entry; both do nothing when given null. The stored values last for the whole process and
 * are shared by every caller, so the entry remembered most recently is what the next Restore
 * applies. Before any Remember, Restore applies the field initializers, for example clockwise on
 * and every distance and height at 0.
 */
using AutomationModel.Entries;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.ViewModels
{
  /// <summary>
  /// Holds one remembered set of TestAtPositionEntry settings; each Remember overwrites the whole
  /// set at once.
  /// </summary>
  public static class LatestSettingsForTestAtPosition
  {

    /// <summary>
    /// Restore uses these start values until the first Remember: clockwise on, wire detection off,
    /// all distances, heights and corrections zero, and picture mode None.
    /// </summary>
    private static bool latestClockWise = true;
    private static bool latestWireDetectMode = false;
    private static Position latestEndPoint = default(Position);
    private static double latestDistanceFromStartPointAsPercentage = 0;
    private static double latestDistanceFrom = 0;

    private static double latestSafeZHeight = 0;
    private static bool latestUseZHeightCorrection = false;
    private static double latestRelativZHeightCorrection = 0;
    private static ENPictureModes latestPictureMode = ENPictureModes.None;

    public static void Remember(TestAtPositionEntry testatpositionentry)
    {
      if (null != testatpositionentry)
      {

        latestClockWise = testatpositionentry.ClockWise;
        latestWireDetectMode = testatpositionentry.WireDetectMode;
        latestSafeZHeight = testatpositionentry.SafeZheight;
        latestDistanceFrom = testatpositionentry.DistanceFrom;
        latestDistanceFromStartPointAsPercentage = testatpositionentry.DistanceFromStartPointAsPercentage;
        latestUseZHeightCorrection = testatpositionentry.UseZHeightCorrection;
        latestRelativZHeightCorrection = testatpositionentry.RelativZHeightCorrection;
        latestPictureMode = testatpositionentry.PictureMode;
        // An end point is kept only when the entry has no EndPointParentName. When a parent name
        // is set, a new default Position is stored instead, so a later Restore onto an entry
        // without a parent gets that default and not a point taken from a named parent.
        if (null == testatpositionentry.EndPointParentName)
        {
          latestEndPoint = testatpositionentry.EndPoint;
        }
        else
        {
          latestEndPoint = new Position();
        }

      }
    }


    /// <summary>
    /// Writes the remembered values onto the entry and covers the same fields as Remember. The end
    /// point is written only when the target entry has no EndPointParentName.
    /// </summary>
    public static void Restore(TestAtPositionEntry testatpositionentry)
    {
      if (null != testatpositionentry)
      {
        testatpositionentry.ClockWise = latestClockWise;
        testatpositionentry.WireDetectMode = latestWireDetectMode;
        testatpositionentry.SafeZheight = latestSafeZHeight;
        testatpositionentry.UseZHeightCorrection = latestUseZHeightCorrection;
        testatpositionentry.RelativZHeightCorrection = latestRelativZHeightCorrection;
        testatpositionentry.DistanceFrom = latestDistanceFrom;
        testatpositionentry.DistanceFromStartPointAsPercentage = latestDistanceFromStartPointAsPercentage;
        testatpositionentry.PictureMode = latestPictureMode;
        if (null == testatpositionentry.EndPointParentName)
        {
          testatpositionentry.EndPoint = latestEndPoint;
        }
        else
        {
          latestEndPoint = new Position();
        }

      }

    }

  }


  /// <summary>
  /// Uses the same remember-and-restore scheme for TestImageProcessingEntry, and also covers
  /// exposure, stage, quadrant, offset, focus and tool-drawing settings.
  /// </summary>
  public static class LatestSettingsForTestImageProcessing
  {
    private static bool _latestClockWise = true;
    private static bool _latestWireDetectMode = false;
    private static Position _latestEndPoint = default(Position);
    private static double _latestDistanceFromStartPointAsPercentage = 0;
    private static double _latestDistanceFrom = 0;
    /// <summary>
    /// Exposure parameters, the image processing program and the focus area all start as null.
    /// </summary>
    private static byte[] _latestExposureParameters = null;
    /// <summary>
    /// The stage position starts as Load, so Restore applies Load until a different position is
    /// remembered.
    /// </summary>
    private static StagePosition _latestStagePosition = StagePosition.Load;
    private static double _latestSafeZHeight = 0;
    private static bool _latestUseZHeightCorrection = false;
    private static double _latestRelativZHeightCorrection = 0;
    private static double _latestWireLength = 0;
    private static byte[] _latestImagingProcessing = null;
    private static bool _latestAutoFocus = false;
    private static ENTestQuadrant _latestTestQuadrant = ENTestQuadrant.A;
    private static bool _latestEnableManualCorrection = true;
    private static int _latestWaitForExposure = 0;
    private static double _latestOffsetX = 0;
    private static double _latestOffsetY = 0;
    private static double _latestOffsetAngle = 0;
    private static Rectangle? _latestFocusArea = null;
    private static double _latestZHeight = 0;

    /// <summary>
    /// Tool drawing starts with an orange brush and a thickness of 2.
    /// </summary>
    private static SolidColorBrush _latestToolColor = System.Windows.Media.Brushes.Orange;
    private static int _latestToolThickness = 2;

    /// <summary>
    /// Copies every setting from the entry into the static fields; the end-point rule is the same
    /// as in LatestSettingsForTestAtPosition.Remember.
    /// </summary>
    public static void Remember(TestImageProcessingEntry testimageprocessingentry)
    {
      if (null != testimageprocessingentry)
      {

        _latestClockWise = testimageprocessingentry.ClockWise;
        _latestWireDetectMode = testimageprocessingentry.WireDetectMode;
        _latestZHeight = testimageprocessingentry.ZHeightFromTestPoint;
        _latestDistanceFrom = testimageprocessingentry.DistanceFrom;
        _latestDistanceFromStartPointAsPercentage = testimageprocessingentry.DistanceFromStartPointAsPercentage;
        // A point tied to a named parent is replaced by a default Position, so it is never carried
        // over to another entry.
        if (null == testimageprocessingentry.EndPointParentName)
        {
          _latestEndPoint = testimageprocessingentry.EndPoint;
        }
        else
        {
          _latestEndPoint = new Position();
        }

        _latestStagePosition = testimageprocessingentry.StagePosition;
        _latestTestQuadrant = testimageprocessingentry.TestQuadrant;
        _latestExposureParameters = testimageprocessingentry.ExposureParameters;
        _latestFocusArea = testimageprocessingentry.FocusArea;
        _latestSafeZHeight = testimageprocessingentry.SafeZheight;
        _latestUseZHeightCorrection = testimageprocessingentry.UseZHeightCorrection;
        _latestRelativZHeightCorrection = testimageprocessingentry.RelativZHeightCorrection;
        _latestZHeight = testimageprocessingentry.ZHeightFromTestPoint;
        _latestWireLength = testimageprocessingentry.WireLength;
        _latestImagingProcessing = testimageprocessingentry.ImageProcessingProgram;
        _latestAutoFocus = testimageprocessingentry.AutoFocus;
        _latestEnableManualCorrection = testimageprocessingentry.EnableManualCorrection;
        _latestWaitForExposure = testimageprocessingentry.WaitForExposure;
        _latestOffsetX = testimageprocessingentry.OffsetX;
        _latestOffsetY = testimageprocessingentry.OffsetY;
        _latestOffsetAngle = testimageprocessingentry.OffsetAngle;
        _latestToolColor = testimageprocessingentry.ToolColor;
        _latestToolThickness = testimageprocessingentry.ToolThickness;
      }
    }
    /// <summary>
    /// Writes the remembered settings onto the entry. Apart from the end point and the three
    /// checked values below, every field is written unconditionally. An entry restored before any
    /// Remember therefore gets the initializer values, for example offsets 0, quadrant A and manual
    /// correction enabled.
    /// </summary>
    public static void Restore(TestImageProcessingEntry testimageprocessingentry)
    {
      if (null != testimageprocessingentry)
      {

        testimageprocessingentry.WireDetectMode = _latestWireDetectMode;
        testimageprocessingentry.ClockWise = _latestClockWise;
        testimageprocessingentry.DistanceFrom = _latestDistanceFrom;
        testimageprocessingentry.DistanceFromStartPointAsPercentage = _latestDistanceFromStartPointAsPercentage;
        if (null == testimageprocessingentry.EndPointParentName)
        {
          testimageprocessingentry.EndPoint = _latestEndPoint;
        }
        else
        {
          _latestEndPoint = new Position();
        }

        // Exposure parameters, focus area and stage position are applied only when something has
        // been remembered, so a fresh entry keeps its own values; a StagePosition.Undefined stored by
        // Remember also leaves the entry's value untouched.
        if (null != _latestExposureParameters)
        {
          testimageprocessingentry.ExposureParameters = _latestExposureParameters;
        }
        if (null != _latestFocusArea)
        {
          testimageprocessingentry.FocusArea = _latestFocusArea;
        }
        if (StagePosition.Undefined != _latestStagePosition)
        {
          testimageprocessingentry.StagePosition = _latestStagePosition;
        }

        // ZHeightFromTestPoint comes from _latestZHeight, which Remember fills from the same
        // property.
        testimageprocessingentry.ZHeightFromTestPoint = _latestZHeight;
        testimageprocessingentry.SafeZheight = _latestSafeZHeight;
        testimageprocessingentry.UseZHeightCorrection = _latestUseZHeightCorrection;
        testimageprocessingentry.RelativZHeightCorrection = _latestRelativZHeightCorrection;
        // The program is written even when it is null, so an entry's own image processing program
        // is replaced by null if none was remembered.
        testimageprocessingentry.ImageProcessingProgram = _latestImagingProcessing;
        testimageprocessingentry.WireLength = _latestWireLength;
        testimageprocessingentry.AutoFocus = _latestAutoFocus;
        testimageprocessingentry.TestQuadrant = _latestTestQuadrant;
        testimageprocessingentry.EnableManualCorrection = _latestEnableManualCorrection;
        testimageprocessingentry.WaitForExposure = _latestWaitForExposure;
        testimageprocessingentry.OffsetX = _latestOffsetX;
        testimageprocessingentry.OffsetY = _latestOffsetY;
        testimageprocessingentry.OffsetAngle = _latestOffsetAngle;
        testimageprocessingentry.ToolColor = _latestToolColor;
        testimageprocessingentry.ToolThickness = _latestToolThickness;
      }
    }
  }
}
