/*
 * Resolves the position an indexed automation entry stands for by walking backwards through the
 * tree of indexed items that lead to it. Each item's CalculatePosition updates a running
 * PositionWithIsRelative until the result becomes absolute. CalculateMove starts from an empty
 * position at the entry's indexed automation parent. CalculatePositionFromIndexedAutomation scans
 * the top-level items and hands containers to CalculatePositionFromIndexedContainer, which
 * recurses one level at a time along the entry's index path. CalculatePositionFromIndexedItem
 * applies a single item and may correct it with fiducials found through FindFiducialHelpers.
 * RefreshPosition works the other way, turning an actual position back into an offset from the
 * entry's computed move.
 */
using AutomationModel.Entries;
using AutomationModel.ViewModels;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Helpers
{
    public static class CalculateMoveHelpersForIndexedItems
    {
        /// <summary>
        /// Returns null when the entry is null, has no indexed automation parent, or the
        /// calculation yields null. With ignorefiducials set to true the result is the nominal
        /// position without fiducial correction. The fiducial code in this class relies on that
        /// nominal position, and because those calls pass true they do not reach the fiducial
        /// branch again.
        /// </summary>
        public static Position CalculateMove(IndexedAutomationEntry indexedentry, bool ignorefiducials = false)
        {
            if (indexedentry != null)
            {
                var indexedautomation = IndexedAutomationHelpers.GetIndexedAutomationParent(indexedentry);
                if (indexedautomation != null)
                {
                    var rtn = CalculatePositionFromIndexedAutomation(indexedentry, indexedautomation, new PositionWithIsRelative(), ignorefiducials);
                    return rtn?.Position;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns an observed position into an offset from the entry's nominal move. With no
        /// fiducial the result is curpos minus currentmove; for example, (10,5) minus (8,5) gives
        /// (2,0). With a valid fiducial, curpos is taken relative to the fiducial's StartPosition,
        /// rotated back into the original frame, added to the fiducial entry's nominal move, and
        /// then currentmove is subtracted. For example, with the fiducial move at (100,0),
        /// StartPosition (102,1), curpos (112,1) and a rotation that leaves offsets unchanged, the
        /// steps give (10,0), then (110,0), and then (2,0) when currentmove is (108,0).
        /// </summary>
        public static Position RefreshPosition(IndexedAutomationEntry indexedentry, Position curpos)
        {
            var currentmove = CalculateMove(indexedentry, true);
            var firstfiducial = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry, false);
            if (firstfiducial != null)
            {
                var fiducialentry = firstfiducial.Item as SetFiducialEntry;
                if (fiducialentry != null)
                {
                    var fiducialmove = CalculateMove(firstfiducial, true);
                    var fiducialposition = fiducialentry.GetFiducialPosition(fiducialentry.Name);
                    if ((fiducialposition != null) && (fiducialposition.FiducialOk))
                    {
                        var newposition = Position.Subtract(curpos, fiducialposition.StartPosition);
                        newposition = fiducialposition.RotationCorrection.CalculateFiducialToOriginalPosition(newposition);
                        return Position.Subtract(Position.Add(fiducialmove, newposition), currentmove);
                    }
                    else if(Utils.MessageBoxImpl.MessageBoxShow(GenericRunSettings.ParentWindow, Resources.FiducialNotExecutedWarning, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return null;
                    }
                }
            }
            // This line is also reached when there is no fiducial, or when the found entry is not
            // a SetFiducialEntry.
            return Position.Subtract(curpos, currentmove);
        }

        #region Private static methods

        /// <summary>
        /// Applies one entry's item to the running position. A null running position gives null. An
        /// entry without an item returns a new instance built from the input, so the position
        /// passes through unchanged. Fiducial positions are looked up on the fiducial entry's
        /// parent item by the fiducial entry's Name. The offset passed to CalculatePosition is the
        /// entry's nominal move minus the fiducial entry's nominal move.
        /// </summary>
        private static PositionWithIsRelative CalculatePositionFromIndexedItem(IndexedAutomationEntry indexedentry, PositionWithIsRelative poswithisrelative, bool ignorefiducials)
        {
            if (poswithisrelative != null)
            {
                var item = indexedentry.Item;
                if (item != null)
                {
                    if (!ignorefiducials)
                    {
                        var firstfiducialfromto = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry, false);
                        var lastfiducialfromto = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry, true);
                        // This branch runs when the two lookups return different entries, meaning
                        // two fiducials are in play. Both must be SetFiducialEntry items, or the
                        // code falls through to the uncorrected call below.
                        if ((lastfiducialfromto != null) && (firstfiducialfromto != lastfiducialfromto))
                        {
                            var firstfiducialfromtoentry = firstfiducialfromto.Item as SetFiducialEntry;
                            if (firstfiducialfromtoentry != null)
                            {
                                var lastfiducialfromtoentry = lastfiducialfromto.Item as SetFiducialEntry;
                                if (lastfiducialfromtoentry != null)
                                {
                                    var lastfiducialfromtomove = CalculateMove(lastfiducialfromto, true);
                                    var firstfiducialfromtomove = CalculateMove(firstfiducialfromto, true);
                                    var currentfind = CalculateMove(indexedentry, true);
                                    var lastfiducial = lastfiducialfromto.Parent.Item.GetFiducialPosition(lastfiducialfromtoentry.Name);
                                    var firstfiducial = firstfiducialfromto.Parent.Item.GetFiducialPosition(firstfiducialfromtoentry.Name);
                                    if ((lastfiducial != null) && (lastfiducial.FiducialOk))
                                    {
                                        // The step runs in four parts. First, take the nominal
                                        // vector from the last fiducial to the first one. Next,
                                        // rotate it into the last fiducial's measured frame. Then
                                        // compare it with the measured gap between the two start
                                        // positions, using the first fiducial's nominal move if
                                        // that fiducial is not OK. Finally, shift the result by
                                        // the difference. For example, with nominal moves first
                                        // (0,0) and last (50,0), starts first (1,0) and last
                                        // (52,0), and no rotation: the return offset is (-50,0),
                                        // the search offset is (-50,0), the activation offset is
                                        // (-51,0), and the shift is (-1,0).
                                        var lastfiducialreturnoriginaloffset = Position.Subtract(firstfiducialfromtomove, lastfiducialfromtomove);
                                        var lastfiducialsearchoffset = lastfiducial.RotationCorrection.CalculateOriginalToFiducialPosition(lastfiducialreturnoriginaloffset);
                                        var firstfiducialactivationoffset = Position.Subtract(((firstfiducial != null) && (firstfiducial.FiducialOk)) ? firstfiducial.StartPosition : firstfiducialfromtomove, lastfiducial.StartPosition);
                                        var newposwithisrelative = item.CalculatePosition(poswithisrelative, lastfiducial, Position.Subtract(currentfind, lastfiducialfromtomove));
                                        newposwithisrelative.Position = Position.Add(newposwithisrelative.Position, Position.Subtract(firstfiducialactivationoffset, lastfiducialsearchoffset));
                                        return newposwithisrelative;
                                    }
                                    else if ((firstfiducial != null) && (firstfiducial.FiducialOk))
                                    {
                                        return item.CalculatePosition(poswithisrelative, firstfiducial, Position.Subtract(currentfind, firstfiducialfromtomove));
                                    }
                                }
                            }
                        }
                        else if (firstfiducialfromto != null)
                        {
                            var fiducialentry = firstfiducialfromto.Item as SetFiducialEntry;
                            if (fiducialentry != null)
                            {
                                var fiducialmove = CalculateMove(firstfiducialfromto, true);
                                var currentfind = CalculateMove(indexedentry, true);
                                var fiducialposition = firstfiducialfromto.Parent.Item.GetFiducialPosition(fiducialentry.Name);
                                if ((fiducialposition != null) && (fiducialposition.FiducialOk))
                                {
                                    return item.CalculatePosition(poswithisrelative, fiducialposition, Position.Subtract(currentfind, fiducialmove));
                                }
                            }
                        }
                    }
                    // Reached when ignorefiducials is set or no usable fiducial was found; the
                    // item then computes its position with no fiducial and no offset.
                    return item.CalculatePosition(poswithisrelative, null, null);
                }
                else
                {
                    return new PositionWithIsRelative(poswithisrelative);
                }
            }
            return null;
        }

        /// <summary>
        /// Level 0 means the top-level index taken from the entry's index path. The loop scans from
        /// that index back to 0. A container is applied as an item first, and the loop stops there
        /// if that gives an absolute, changed result for the target entry itself. Otherwise the
        /// loop descends into the container, continues while the result stays relative, and stops
        /// once it is absolute. A plain item stops the scan as soon as the result is absolute. If
        /// the index is out of range, the returned position is a new instance built from the input.
        /// </summary>
        private static PositionWithIsRelative CalculatePositionFromIndexedAutomation(IndexedAutomationEntry indexedentry, IndexedAutomation indexedautomation, PositionWithIsRelative poswithisrelative, bool ignorefiducials)
        {
            var level = 0;
            if ((indexedentry != null) && (indexedautomation != null) && (poswithisrelative != null))
            {
                var rtn = new PositionWithIsRelative(poswithisrelative);
                var containeritems = indexedautomation.ContainerItems;
                if ((containeritems != null) && (containeritems.Count > 0))
                {
                    var index = IndexedAutomationHelpers.GetCurrentIndexForLevel(indexedentry.GetIndex(), level);
                    if (index < containeritems.Count)
                    {
                        for (int i = index; i >= 0; i--)
                        {
                            var item = containeritems[i];
                            if (item != null)
                            {
                                var containeritem = item as IndexedAutomationEntryContainer;
                                if (containeritem != null)
                                {
                                    rtn = CalculatePositionFromIndexedItem(item, rtn, ignorefiducials);
                                    if (rtn.IsChanged && !rtn.IsRelative && (indexedentry.Index == item.Index))
                                    {
                                        break;
                                    }
                                    rtn = CalculatePositionFromIndexedContainer(indexedentry, containeritem, rtn, level + 1, ignorefiducials, true);
                                    if (rtn.IsRelative)
                                    {
                                        continue;
                                    }
                                    break;
                                }
                                else
                                {
                                    rtn = CalculatePositionFromIndexedItem(item, rtn, ignorefiducials);
                                    if (!rtn.IsRelative)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                return rtn;
            }
            return null;
        }

        /// <summary>
        /// Handles one container at the given level. Unlike the top level, it follows only the
        /// child at the entry's index for that level. When uselastifnotfound is true and
        /// GetCurrentIndexForLevel returns int.MaxValue, the last child is used instead. Deeper
        /// calls pass false, so int.MaxValue fails the range check, and the position is returned as
        /// a new instance built from the input.
        /// </summary>
        private static PositionWithIsRelative CalculatePositionFromIndexedContainer(IndexedAutomationEntry indexedentry, IndexedAutomationEntryContainer indexedcontainer, PositionWithIsRelative poswithisrelative, int level, bool ignorefiducials, bool uselastifnotfound)
        {
            if ((indexedentry != null) && (indexedcontainer != null) && (poswithisrelative != null))
            {
                var rtn = new PositionWithIsRelative(poswithisrelative);
                var containeritems = indexedcontainer.ContainerItems;
                if ((containeritems != null) && (containeritems.Count > 0))
                {
                    var index = IndexedAutomationHelpers.GetCurrentIndexForLevel(indexedentry.GetIndex(), level);
                    if (uselastifnotfound && (index == int.MaxValue))
                    {
                        index = containeritems.Count - 1;
                    }
                    if (index < containeritems.Count)
                    {
                        var item = containeritems[index];
                        if (item != null)
                        {
                            var containeritem = item as IndexedAutomationEntryContainer;
                            if (containeritem != null)
                            {
                                rtn = CalculatePositionFromIndexedItem(item, rtn, ignorefiducials);
                                // When the child container does not change the position, earlier
                                // non-container siblings are applied from nearest to farthest. The
                                // scan stops after the first one that changes the position and
                                // whose item is an IAutomationEntryWithPosition that
                                // CanCalculatePosition.
                                if (!rtn.IsChanged)
                                {
                                    if (index >= 1)
                                    {
                                        for (int i = index - 1; i >= 0; i--)
                                        {
                                            var calculateitem = containeritems[i];
                                            if ((calculateitem != null) && (!(calculateitem is IndexedAutomationEntryContainer)))
                                            {
                                                rtn = CalculatePositionFromIndexedItem(calculateitem, rtn, ignorefiducials);
                                                if (rtn.IsChanged)
                                                {
                                                    var calculateitemobj = calculateitem.Item as IAutomationEntryWithPosition;
                                                    if ((calculateitemobj != null) && (calculateitemobj.CanCalculatePosition()))
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                rtn = CalculatePositionFromIndexedContainer(indexedentry, containeritem, rtn, level + 1, ignorefiducials, false);
                            }
                            else
                            {
                                // A non-container child is applied directly, with no scan of its
                                // siblings.
                                rtn = CalculatePositionFromIndexedItem(item, rtn, ignorefiducials);
                            }
                        }
                    }
                }
                return rtn;
            }
            return null;
        }

        #endregion
    }
}
