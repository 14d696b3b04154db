/*
 * Writes small catalogue XML files into a temporary folder and reads them with
 * XmlParser.DeserializeElement into Material, Sandwich, Family and Detail objects. Each test
 * checks element values, attributes, nested lists and the SolveRiaUserData section. xUnit creates
 * a new instance for every test, so the constructor makes a fresh folder and Dispose deletes it
 * with everything in it. BrickMaterial is a format string with the material name as {0} and the
 * fire_class value as {1}. The same body can therefore sit in a standalone material and twice in
 * one sandwich with different values.
 */
using System;
using System.IO;
using System.Linq;
using TalriTor.Catalogues.Objects;
using TalriTor.Common;
using TalriTor.Common.Objects;
using Xunit;

namespace Tests.TalriTor
{
    /// <summary>
    /// Catalogue packages as the add-in reads them: XmlParser.DeserializeElement, with the user
    /// data read through MelroBex's XML parser.
    /// </summary>
    public class CatalogueXmlTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name gives each test instance a folder of its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "talritor-xml-" + Guid.NewGuid().ToString("N"));

        public CatalogueXmlTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The true argument deletes recursively, which also removes every file Write created.
            Directory.Delete(dir, true);
        }

        private string Write(string xml)
        {
            string file = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".xml");
            // Each file starts with a UTF-8 XML declaration, and WriteAllText writes UTF-8, so the
            // two agree.
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml);
            return file;
        }

        /// <summary>
        /// Quotes are doubled in this verbatim string. The only braces are the {0} and {1}
        /// placeholders, and any other brace would make string.Format throw.
        /// </summary>
        private const string BrickMaterial = @"
    <Name>{0}</Name><Guid>5f0c1a52-0d7e-4b8c-9a43-2b8e8f0b6c11</Guid><Manufacturer>Acme</Manufacturer>
    <Class>Masonry</Class><Transparency>10</Transparency>
    <Color R=""180"" G=""60"" B=""40"" />
    <Appearance><Name>Brick red</Name><Placeholder>Placeholder</Placeholder><File>brick.rvt</File><RvtFile>1</RvtFile></Appearance>
    <ThermalProperties><Name>Brick thermal</Name><ThermalConductivity>0.8</ThermalConductivity><Density>1800</Density><TransmitsLight>false</TransmitsLight></ThermalProperties>
    <Parameters><Parameter Group=""-5000131""><Name>Class</Name><IsShared>true</IsShared><Guid>0b1fd4d4-8a9e-4a57-bd41-7b0fd1f6d9a2</Guid><Value>A</Value><ParameterType>1</ParameterType></Parameter></Parameters>
    <BuildInParams><BuildInParam Definition=""-1010103"" Unit=""-1"">Acme model</BuildInParam></BuildInParams>
    <SolveRiaUserData>
      <XMLProperties><Property Name=""fire_class"">{1}</Property></XMLProperties>
      <PropertySets><PropertySet Name=""Pset_Brick"" Title=""Brick"" Guid=""6b2a3f0e-47a1-4f52-8a55-0c1a4b0d2e77""><Property Name=""colour"" Guid=""9d3c1e55-1c0b-4ab9-8f6e-5a2d7c0e3b19"">red</Property></PropertySet></PropertySets>
    </SolveRiaUserData>";

        [Fact]
        public void Material_is_read_with_its_assets_parameters_and_user_data()
        {
            string file = Write("<Material>" + string.Format(BrickMaterial, "Brick", "A1") + "</Material>");

            var material = XmlParser.DeserializeElement<Material>(file);

            Assert.Equal("Brick", material.Name);
            // XmlFile keeps the path the object was read from, which DeleteXmlFile later uses.
            Assert.Equal(file, material.XmlFile);
            // The R, G and B attributes of Color read as bytes: 180, 60 and 40.
            Assert.Equal(new byte[] { 180, 60, 40 }, new[] { material.Color.R, material.Color.G, material.Color.B });
            Assert.Equal("Placeholder", material.Appearance.Placeholder);
            // The RvtFile element "1" reads as the integer 1.
            Assert.Equal(1, material.Appearance.RvtFile);
            Assert.Equal(0.8, material.ThermalProperties.ThermalConductivity);
            // The XML has no StructuralProperties element, so the property stays null rather than
            // holding an empty object.
            Assert.Null(material.StructuralProperties);
            // The Group attribute parses as a negative int, and IsShared "true" reads as a bool.
            Assert.Equal(-5000131, material.Parameters.Single().Group);
            Assert.True(material.Parameters.Single().IsShared);
            Assert.Equal("Acme model", material.BuildInParams.Single().Value);
            // The user data comes from the material's SolveRiaUserData element: fire_class from
            // XMLProperties, and the set with code Pset_Brick from PropertySets.
            Assert.Equal("A1", material.UserData.GetProperties().GetUniquePropertyValue("fire_class"));
            var pset = material.UserData.GetPropertySets().Single();
            Assert.Equal("Pset_Brick", pset.Code);
            Assert.Equal("red", pset.Single().Value);

            // Removes the file recorded in XmlFile.
            material.DeleteXmlFile();
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void Sandwich_layers_get_the_user_data_of_their_own_material()
        {
            // Both layers contain a full material with its own SolveRiaUserData, and the sandwich
            // has its own as well. Each object must get the section under its own element, not the
            // first one in the file.
            string file = Write(@"<Sandwich>
  <Name>ETICS 200</Name><SandwichType>1</SandwichType>
  <Files><RvtFile Id=""1""><File>assets.rvt</File><Type>1</Type></RvtFile></Files>
  <Layers>
    <Layer><Order>1</Order><Width>200</Width><Priority>3</Priority><IsWrapping>true</IsWrapping><Material>" + string.Format(BrickMaterial, "EPS", "E") + @"</Material></Layer>
    <Layer><Order>2</Order><Width>175</Width><Priority>1</Priority><IsCore>true</IsCore><Material>" + string.Format(BrickMaterial, "Brick", "A1") + @"</Material></Layer>
  </Layers>
  <SolveRiaUserData><XMLProperties><Property Name=""wind_load"">1</Property></XMLProperties></SolveRiaUserData>
</Sandwich>");

            var sandwich = XmlParser.DeserializeElement<Sandwich>(file);

            // SandwichType 1 reads as SandwichType.Wall, and the RvtFile Type 1 as
            // RvtFileType.Appearance. GetFileById looks the file up by its Id attribute.
            Assert.Equal(SandwichType.Wall, sandwich.SandwichType);
            Assert.Equal("assets.rvt", sandwich.GetFileById(1).File);
            Assert.Equal(RvtFileType.Appearance, sandwich.GetFileById(1).Type);
            Assert.Equal(new[] { "EPS", "Brick" }, sandwich.Layers.Select(x => x.Material.Name));
            Assert.True(sandwich.Layers[1].IsCore);
            // The sandwich's wind_load comes from the section directly under the root. Each
            // layer's fire_class comes from its own material: E for EPS, A1 for Brick.
            Assert.Equal("1", sandwich.UserData.GetProperties().GetUniquePropertyValue("wind_load"));
            Assert.Equal("E", sandwich.Layers[0].Material.UserData.GetProperties().GetUniquePropertyValue("fire_class"));
            Assert.Equal("A1", sandwich.Layers[1].Material.UserData.GetProperties().GetUniquePropertyValue("fire_class"));
        }

        [Fact]
        public void Family_and_detail_are_read_with_their_files()
        {
            var family = XmlParser.DeserializeElement<Family>(Write(@"<Family>
  <Name>Door single</Name><File>Door single.rfa</File><Txt>Door single.txt</Txt>
  <MaterialParameter>Leaf</MaterialParameter><Material><Name>Oak</Name><File>oak.rvt</File></Material>
</Family>"));
            var detail = XmlParser.DeserializeElement<Detail>(Write(@"<Detail>
  <Name>Window sill: detail 1/2</Name><File>sill.dwg</File><Manufacturer>Acme</Manufacturer><Cost>12.5</Cost>
  <SolveRiaUserData><XMLProperties><Property Name=""scale"">1:5</Property></XMLProperties></SolveRiaUserData>
</Detail>"));

            Assert.Equal("Door single", family.GetFamilyName());
            // The getters prepend the Settings folders by plain concatenation, so FamiliesDir and
            // FilesDir must end with a separator.
            Assert.Equal(Settings.Instance.FamiliesDir + "Door single.rfa", family.GetFile());
            Assert.Equal(Settings.Instance.FamiliesDir + "Door single.txt", family.GetTxt());
            Assert.Equal("Oak", family.Material.Name);
            Assert.Equal(Settings.Instance.FilesDir + "oak.rvt", family.Material.GetFile());

            // GetName replaces ':' and '/' with '_': "Window sill: detail 1/2" becomes "Window
            // sill_ detail 1_2".
            Assert.Equal("Window sill_ detail 1_2", detail.GetName());
            Assert.Equal(Settings.Instance.FilesDir + "sill.dwg", detail.GetFile());
            // Cost stays the string "12.5" rather than a number.
            Assert.Equal("12.5", detail.Cost);
            Assert.Equal("1:5", detail.UserData.GetProperties().GetUniquePropertyValue("scale"));
        }
    }
}
