using System.Data;
using System.IO.Compression;
using System.Text;
using ExcelDataReader;
using Xunit;

namespace DataGenerator.Tests
{
    public class DictionaryImportTests
    {
        private const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string Relationships = "http://schemas.openxmlformats.org/package/2006/relationships";
        private const string OfficeDocument = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        [Fact]
        public void ExcelFile_IsReadSheetBySheet_AndAShortRowIsPaddedWithEmptyCells()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("dg-xlsx-").FullName, "Colours.xlsx");
            WriteXlsx(path,
                ("Colours", "<row><c r=\"A1\" t=\"inlineStr\"><is><t>Name</t></is></c><c r=\"B1\" t=\"inlineStr\"><is><t>Code</t></is></c></row>"
                          + "<row><c r=\"A2\" t=\"inlineStr\"><is><t>Red</t></is></c><c r=\"B2\"><v>1</v></c></row>"
                          + "<row><c r=\"A3\" t=\"inlineStr\"><is><t>Green</t></is></c></row>"),
                ("Sizes", "<row><c r=\"A1\"><v>42</v></c></row>"));

            // as LoadDictionaryFromExcelFileViewModel.LoadAllLinesFromFile / GetExcelReader read it
            DataSet result;
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                using (var reader = ExcelReaderFactory.CreateOpenXmlReader(stream))
                {
                    result = reader.AsDataSet();
                }
            }

            Assert.Equal(new[] { "Colours", "Sizes" }, result.Tables.Cast<DataTable>().Select(x => x.TableName));
            var rows = result.Tables[0].Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(c => c?.ToString() ?? string.Empty)));
            Assert.Equal(new[] { "Name|Code", "Red|1", "Green|" }, rows);
            Assert.Equal(42d, result.Tables[1].Rows[0][0]);
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        private static void WriteXlsx(string path, params (string Name, string Rows)[] sheets)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Add(string name, string xml)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        writer.Write(xml);
                    }
                }

                Add("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                    + "<Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                Add("_rels/.rels", $"<Relationships xmlns=\"{Relationships}\"><Relationship Id=\"rId1\" Type=\"{OfficeDocument}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Add("xl/workbook.xml", $"<workbook xmlns=\"{Main}\" xmlns:r=\"{OfficeDocument}\"><sheets>"
                    + string.Concat(sheets.Select((s, i) => $"<sheet name=\"{s.Name}\" sheetId=\"{i + 1}\" r:id=\"rId{i + 1}\"/>")) + "</sheets></workbook>");
                Add("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{Relationships}\">"
                    + string.Concat(sheets.Select((s, i) => $"<Relationship Id=\"rId{i + 1}\" Type=\"{OfficeDocument}/worksheet\" Target=\"worksheets/sheet{i + 1}.xml\"/>")) + "</Relationships>");
                for (int i = 0; i < sheets.Length; i++)
                {
                    Add($"xl/worksheets/sheet{i + 1}.xml", $"<worksheet xmlns=\"{Main}\"><sheetData>{sheets[i].Rows}</sheetData></worksheet>");
                }
            }
        }
    }
}
