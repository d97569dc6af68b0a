/*
 * Reads the shared test model into an attribute storage and checks the queries it answers. These
 * cover typed property values with their unit conversions, lookups by set and by dotted name,
 * searches by value across entities, product names and hierarchy parents. Entity ids follow the
 * order in which the test model adds its entities: 0 wall, 1 slab, 2 rebar, 3 storey.
 */
using System;
using System.Linq;
using Tekla.Common.Geometry;
using TrimBimAttributeViewer;
using Xunit;

namespace App.Tests
{
    public class TrimBimAttributeTests
    {
        [Fact]
        public void AttributeStorageAnswersPropertyProductAndHierarchyQueries()
        {
            var storage = new AttributeStorageTrimBim(TrimBimTestModel.Read(TrimBimTestModel.Build()));

            // FindByValue is called through the interface with one named qualifier argument per
            // call.
            IAttributeStorage attributes = storage;
            // The wall has only Pset_Common bound.
            var wallSet = Assert.Single(storage.GetPropertySets(0));
            Assert.Equal("Pset_Common", wallSet.Name);
            var p = wallSet.Properties.ToDictionary(x => x.Name);
            Assert.Equal(2500, ((PropertyLengthMeasure)p["Length"]).LengthAsMillimeters);
            Assert.Equal(1.5, ((PropertyAreaMeasure)p["Area"]).AreaAsSquareMeters);
            Assert.Equal(0.75, ((PropertyVolumeMeasure)p["Volume"]).VolumeAsCubicMeters);
            Assert.Equal(1800, ((PropertyMassMeasure)p["Mass"]).MassAsKilograms);
            Assert.Equal(30, ((PropertyAngleValue)p["Slope"]).Angle.Degrees, 9);
            Assert.Equal("Concrete", ((PropertyStringValue)p["Material"]).StringValue);
            Assert.Equal(7, ((PropertyIntValue)p["Count"]).IntValue);
            Assert.Equal(1.25, ((PropertyDoubleValue)p["Factor"]).DoubleValue);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), ((PropertyDateTimeValue)p["Cast"]).DateTime);
            Assert.True(((PropertyBooleanValue)p["LoadBearing"]).BooleanValue);

            // The slab has Pset_Common and Pset_Slab bound.
            Assert.Equal(2, storage.GetPropertySets(1).Count);
            Assert.Equal("Pset_Slab", storage.GetPropertySet(1, "Pset_Slab").Name);
            // A lowercase dotted name still finds Pset_Slab's Length, so the set.property lookup
            // is asserted to match regardless of case.
            Assert.Equal(300, ((PropertyLengthMeasure)storage.GetProperty(1, "pset_slab.length")).LengthAsMillimeters);
            // The rebar has no property set bound, so even a known name yields null.
            Assert.Null(storage.GetProperty(2, "Pset_Common.Length"));

            Assert.Contains("Product Name", storage.FindAttributeNames());
            Assert.Contains("Pset_Common.Slope", storage.FindFullyQualifiedAttributeNames());
            // The wall and the slab share Length 2500 from Pset_Common, so only the slab's
            // Pset_Slab length of 300 passes.
            Assert.Equal(new uint[] { 1 }, attributes.FindByValue(lengthQualifierFunc: l => l < 1000));
            // The two results are sorted because their order is not part of what is checked.
            Assert.Equal(new uint[] { 0, 1 }, attributes.FindByValue(stringQualifierFunc: s => s == "Concrete").OrderBy(e => e));
            Assert.Equal(new uint[] { 0, 1 }, attributes.FindByValue(angleQualifierFunc: a => a.Degrees > 29).OrderBy(e => e));
            // Count is 7 on both entities, so nothing exceeds 7.
            Assert.Empty(attributes.FindByValue(intQualifierFunc: i => i > 7));
            // Both entities share one length value, so they come back as a single group.
            Assert.Equal(new uint[] { 0, 1 }, storage.FindLengthMeasures("Pset_Common.Length").Single().Item2);

            var products = storage.GetAllProducts();
            // The chain is entity id to product id, then the product's NameId, then the names
            // table.
            Assert.Equal("Wall 1", products.Names[(int)products.Products[(int)storage.ProductIdsByEntityIds[0]].NameId]);
            // Both hierarchy nodes have the storey, entity 3, as their parent.
            Assert.Equal(new uint[] { 3, 3 }, storage.GetHierarchyNodes().Select(n => n.ParentId));
        }
    }
}
