/*
 * Checks two data-layer behaviours. A prepared filter that mixes a GUID literal with typed named
 * parameters selects the right rows. NominalDiameter comparison works across inch and millimetre
 * values.
 */
using System;
using System.Collections.Generic;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PartsRepository.Specification;
using Xunit;

namespace PipePartsRepository.Tests
{
    public class DataObjectsTests : SampleSpecTest
    {
        [Fact]
        public void FilterSelectsRowsByParametersAndGuidLiteral()
        {
            PipePartSpecification spec = NewSpec();
            PartQueryResults results;
            // The <> test on the family id leaves out family A, so of the 6 in tees only family
            // B's remains.
            string where = "PartFamilyId <> " +
                PnPDatabase.ToSQLLiteral(new Guid("aaaaaaaa-0000-0000-0000-00000000000a")) +
                " and (NominalDiameter=:NDV and NominalUnit=:NDU)";
            using (PnPSelectFilter filter = spec.Database.Tables["Tee"].PrepareFilter(where))
            {
                // Each parameter gets its type before its value.
                filter.Parameters["NDV"].ParamType = typeof(double);
                filter.Parameters["NDU"].ParamType = typeof(string);
                filter.Parameters["NDV"].Value = 6.0;
                filter.Parameters["NDU"].Value = "in";
                results = spec.SelectParts(filter, null);
            }

            // Read after the filter is disposed, as SelectPartByPartReference does.
            Assert.Equal("TEE-B-6", ((SpecPart)results.NextPart()).CatalogId);
            Assert.Null(results.NextPart());
        }

        [Fact]
        public void NominalDiameterComparesAcrossUnits()
        {
            NominalDiameter in4 = new NominalDiameter(4, "in");

            // A 4 in size compares equal to 100 mm in both directions, and 80 mm compares smaller.
            Assert.Equal(0, in4.CompareTo(new NominalDiameter(100, "mm")));
            Assert.Equal(0, new NominalDiameter(100, "mm").CompareTo(in4));
            Assert.True(in4.CompareTo(new NominalDiameter(80, "mm")) > 0);
            // 7 in has no standard millimetre pair, so the next comparison falls back to
            // conversion: 7 × 25.4 = 177.8 mm, which is above 170.
            Assert.True(new NominalDiameter(7, "in").GetAlternativeND(null).IsNull);
            // Without a standard pair, 25.4 mm make an inch: 170 mm is under 7 in.
            Assert.True(new NominalDiameter(7, "in").CompareTo(new NominalDiameter(170, "mm")) > 0);
        }
    }
}
