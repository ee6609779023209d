/*
 * Judges one shape against its comparison settings, using the results gathered for it, all at
 * construction. Each setting gives an error flag, either from the whole shape's rate in percent
 * or, for cell settings, from per-cell rates that also list the failing cells. The flags are
 * folded in settings order using each setting's union. Failing cells from all settings are joined
 * into one list. A forced error set later overrides the computed one and survives cloning.
 */
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Models.Comparison
{
    public class ShapeBELNERENResult : IDisposable
    {
        public string ShapeID => Shape?.ID ?? "";
        public string ShapeName => Shape?.Name ?? "";
        public int ShapeNumber => Shape?.Number ?? 0;
        public CPoint ShapeCenter => Shape?.Center ?? new CPoint();
        public int ShapeBitOffset => Shape?.BitOffset ?? 0;
        /// <summary>
        /// The shape and results are only read here, but the results are disposed along with this
        /// object.
        /// </summary>
        IShape Shape { get; }
        BELNERENResults Results { get; }
        public int TotalPoints => Results?.TotalPointsInShape ?? 0;

        public bool ForceError { get; private set; } = false;
        public bool Error { get; private set; } = false;
        public List<Cell> ErrorCells { get; private set; } = new List<Cell>();
        public List<EditableKeyValuePair<BELNERENSetting, bool>> SettingsErrors { get; } = new List<EditableKeyValuePair<BELNERENSetting, bool>>();
        public List<EditableKeyValuePair<BELNERENSetting, List<Cell>>> SettingsErrorCells { get; } = new List<EditableKeyValuePair<BELNERENSetting, List<Cell>>>();

        public ShapeBELNERENResult(IShape shape, BELNERENResults results)
        {
            Shape = shape;
            Results = results;
            // Calculate runs only here, so later changes to the shape or the results are not
            // reflected.
            Calculate();
        }

        public ShapeBELNERENResult Clone()
        {
            ShapeBELNERENResult belnerenResult = new ShapeBELNERENResult(Shape?.Clone(), Results?.Clone());
            if (ForceError)
            {
                // Only a forced error is copied; otherwise the clone recomputes its error from the
                // cloned shape and results.
                belnerenResult.ForceError = true;
                belnerenResult.Error = Error;
            }
            return belnerenResult;
        }

        void Calculate()
        {
            // With no shape, no results or no settings, every list stays empty and Error stays
            // false.
            if (Shape == null || Results == null || Shape.ComparisonSettings == null || Shape.ComparisonSettings.Settings == null || Shape.ComparisonSettings.Settings.Count == 0) { return; }

            foreach (BELNERENSetting setting in Shape.ComparisonSettings.Settings)
            {
                if (setting.ApplyComparisonToCells)
                {
                    var errorsCells = IsErrorCells(setting);
                    // The flag is true when any cell fails; cells are stored only when at least
                    // one fails.
                    SettingsErrors.Add(new EditableKeyValuePair<BELNERENSetting, bool>(setting, errorsCells.Key));
                    if (errorsCells.Value.Count > 0)
                    {
                        SettingsErrorCells.Add(new EditableKeyValuePair<BELNERENSetting, List<Cell>>(setting, errorsCells.Value));
                    }
                }
                else
                {
                    bool err = IsError(setting);
                    SettingsErrors.Add(new EditableKeyValuePair<BELNERENSetting, bool>(setting, err));
                }
            }

            CalculateIsError();
            CalculateErrorCells();
        }

        bool IsError(BELNERENSetting setting)
        {
            if (setting == null || setting.ApplyComparisonToCells) { return false; }
            return CompareLowHighRatioWithRate(setting, RateForSetting(setting));
        }

        EditableKeyValuePair<bool, List<Cell>> IsErrorCells(BELNERENSetting setting)
        {
            var result = new EditableKeyValuePair<bool, List<Cell>>(false, new List<Cell>());

            if (setting == null || !setting.ApplyComparisonToCells) { return result; }

            BELNERENResult belnerenResult = ResultForSetting(setting);

            if (belnerenResult == null) { return result; }

            // Each active cell of the shape is rated from this setting's points and tested on its
            // own.
            Dictionary<Cell, int> allCellsRatios = Shape.CalculateActiveCellsRatios(belnerenResult.ComparisonPoints);
            foreach (var item in allCellsRatios)
            {
                if (CompareLowHighRatioWithRate(setting, item.Value))
                {
                    result.Value.Add(item.Key);
                    if (!result.Key) { result.Key = true; }
                }
            }

            return result;
        }

        bool CompareLowHighRatioWithRate(BELNERENSetting setting, int rate)
        {
            // NotMatching counts differing points, so a rate inside (Low, High] is an error. With
            // the defaults 1 and 100, a rate of 0 or 1 passes and 2 to 100 fail.
            if (setting.ComparisonType == Enums.ComparisonType.CompareNotMatching)
            {
                return rate > setting.ComparisonLowRatio && rate <= setting.ComparisonHighRatio;
            }
            else if (setting.ComparisonType == Enums.ComparisonType.CompareMatching)
            {
                // Matching counts agreeing points, so a rate at or below Low, or above High, is an
                // error. With the defaults of 1 and 100, 0 or 1 fail and 2 to 100 pass.
                return rate <= setting.ComparisonLowRatio || rate > setting.ComparisonHighRatio;
            }

            // Any other comparison type never reports an error.
            return false;
        }

        void CalculateIsError()
        {
            Error = false;
            if (SettingsErrors.Count > 0)
            {
                // The first setting's union is never read; that setting only seeds the fold.
                Error = SettingsErrors[0].Value;

                for (int i = 1; i < SettingsErrors.Count; i++)
                {
                    BELNERENSetting setting = SettingsErrors[i].Key;
                    bool nextErr = SettingsErrors[i].Value;

                    // Under AND, any error makes the result an error; under OR, an error remains
                    // only if every joined setting failed. Example: the flags false then true give
                    // true under AND and false under OR.
                    if (setting.ComparisonUnion == Enums.ComparisonUnion.AND) { Error |= nextErr; }
                    if (setting.ComparisonUnion == Enums.ComparisonUnion.OR) { Error &= nextErr; }
                }
            }
        }

        void CalculateErrorCells()
        {
            // Cells are appended setting by setting without removing duplicates, so a cell that
            // fails two settings appears twice.
            ErrorCells.Clear();
            foreach (var item in SettingsErrorCells)
            {
                ErrorCells.AddRange(item.Value);
            }
        }

        int RateForSetting(BELNERENSetting setting)
        {
            int res = 0;
            int? rc = ResultForSetting(setting)?.ComparisonPoints?.Count;
            if (rc != null && Results.TotalPointsInShape > 0)
            {
                // Example: 120 of 500 points gives 24. A missing result or a zero total gives 0.
                res = (int)(rc.Value * 100.0 / Results.TotalPointsInShape);
            }
            return res;
        }

        BELNERENResult ResultForSetting(BELNERENSetting setting)
        {
            // SingleOrDefault throws if two results share a setting ID, so IDs must be unique
            // within the results.
            return Results.Results?.SingleOrDefault(x => x.SettingID == setting.ID);
        }

        public int RateForSelectedSetting()
        {
            if (Shape == null || Shape.ComparisonSettings == null || Results == null || Shape.ComparisonSettings.Settings == null || Shape.ComparisonSettings.Settings.Count == 0) { return 0; }
            // The checks above ensure there is at least one setting, so the selected setting is
            // never null here.
            return RateForSetting(Shape.ComparisonSettings.SelectedSetting());
        }

        public List<CPoint> PointsForSelectedSetting()
        {
            if (Shape == null || Shape.ComparisonSettings == null || Results == null || Shape.ComparisonSettings.Settings == null || Shape.ComparisonSettings.Settings.Count == 0) { return new List<CPoint>(); }
            return ResultForSetting(Shape.ComparisonSettings.SelectedSetting())?.ComparisonPoints ?? new List<CPoint>();
        }

        public void Dispose()
        {
            Results?.Dispose();
        }

        public void ForceSetError(bool error)
        {
            // Sets Error directly; nothing recomputes it after construction, so the forced value
            // stays.
            ForceError = true;
            Error = error;
        }
    }
}
