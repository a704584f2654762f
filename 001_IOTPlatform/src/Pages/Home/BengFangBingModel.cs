/*
 * Holds page data: a sequence of point records plus four single point records, all plain settable
 * properties with no logic.
 */
using IOTPlatform.Model;
using System.Collections.Generic;

namespace IOTPlatform.Pages.Home
{
    public class BengFangBingModel
    {
        /// <summary>
        /// Null until assigned; no empty default exists.
        /// </summary>
        public IEnumerable<PointDataModel> NormalModel { get; set; }

        public PointDataModel OneElecOpenModel { get; set; }

        public PointDataModel OneElecCloseModel { get; set; }

        public PointDataModel TwoElecOpenModel { get; set; }

        public PointDataModel TwoElecCloseModel { get; set; }
    }
}
