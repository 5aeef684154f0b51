// The queries the main window's list, duplicate check and properties rest on, on the shipped
// first-run database with exam files imported through the program's parser.
using CaldaBex;
using Xunit;
using ExamImport;

namespace CaldaBex.Tests;

/// <summary>
/// Each test calls UseFreshAppData first, so it runs against its own copy of the shipped database.
/// </summary>
public class MainModelTests
{
	/// <summary>Imports a demo file and then an un-activated premium file; returns their ids.</summary>
	static async Task<(long demo, long premium)> ImportDemoAndPremium()
	{
		// A fresh folder means the two imports below are the only rows.
		DemoExam.UseFreshAppData();
		var parser = new ExamXmlParser();
		var demo = await parser.ParseExamXmlAsync(DemoExam.Xml());
		var demoSaved = parser.SaveExamFile(demo.Item1, demo.Item2, "demo.calmevel", "d1.calmevel", demo.Item4);
		// The premium copy differs from the demo in type (1) and exam id (777), so rows can be
		// told apart by either value.
		var premium = await parser.ParseExamXmlAsync(DemoExam.Xml(type: 1, dbExamId: 777));
		var premiumSaved = parser.SaveExamFile(premium.Item1, premium.Item2, "premium.calmevel", "p1.calmevel", premium.Item4);
		Assert.True(demoSaved.Item1 && premiumSaved.Item1);
		return (demoSaved.Item2, premiumSaved.Item2);
	}

	[Fact]
	public void ShippedDatabaseOpensEmptyWithTheDefaultOptions()
	{
		DemoExam.UseFreshAppData();
		var model = new MainModel();
		// A fresh copy of the shipped database opens and lists no files before any import.
		Assert.True(model.CheckDBAvailable());
		Assert.Empty(model.GetAllAddedFiles(0));
		OptionsViewModel options = model.GetAllOptions();
		Assert.Equal(1, options.option_id);
		Assert.Equal(100, options.option_text_size);
		Assert.Equal(1, options.option_proxy_protocol);
		Assert.Equal(0, options.option_use_proxy);
	}

	[Theory]
	[InlineData(0, new long[] { 1, 2 })]
	[InlineData(1, new long[] { 1 })]
	[InlineData(2, new long[] { 2 })]
	public async Task GetAllAddedFilesFiltersByTypeNewestFirst(int fileTypeFilter, long[] types)
	{
		await ImportDemoAndPremium();
		// Filter 0 gives both rows, newest first, so the premium file (imported second) comes
		// ahead of the demo.
		Assert.Equal(types, new MainModel().GetAllAddedFiles(fileTypeFilter).Select(f => f.file_type));
	}

	[Fact]
	public async Task IfFileAlreadyExistFindsTheImportedName()
	{
		var (demo, premium) = await ImportDemoAndPremium();
		var model = new MainModel();
		// The lookup is by the name the user imported, not the copy's folder name. An unknown name
		// gives null.
		Assert.Equal(demo, model.IfFileAlreadyExist("demo.calmevel"));
		Assert.Equal(premium, model.IfFileAlreadyExist("premium.calmevel"));
		Assert.Null(model.IfFileAlreadyExist("other.calmevel"));
	}

	[Fact]
	public async Task GetSingleFileDetailGivesTheStoredRow()
	{
		var (demo, premium) = await ImportDemoAndPremium();
		var model = new MainModel();
		ExamFileViewModel d = model.GetSingleFileDetail(demo);
		Assert.Equal(("demo.calmevel", "d1.calmevel", "DX-100", "DemoVendor", "Demo exam", "1.0"), (d.file_name, d.file_folder_name, d.file_code, d.file_vendor, d.file_desc, d.file_version));
		// The demo row is stored as activated (1), and file_quesions holds the exam's total of 6.
		Assert.Equal((2L, 1L, 4242L, 6L), (d.file_type, d.file_activated, d.file_exam_id, d.file_quesions));
		Assert.Equal("https://vendor.example/buy", d.file_buy_link);
		// The added date is stored as a ticks string.
		Assert.True(long.Parse(d.file_added_date) <= DateTime.Now.Ticks);
		ExamFileViewModel p = model.GetSingleFileDetail(premium);
		// The premium row is not activated, has no expiry date and counts two sections, one per
		// topic.
		Assert.Equal((1L, 0L, 777L, 2L), (p.file_type, p.file_activated, p.file_exam_id, p.file_sections));
		Assert.Null(p.file_expiry_date);
		// premium + 1 serves as an unused id, the premium row being the last inserted. A missing
		// id gives null.
		Assert.Null(model.GetSingleFileDetail(premium + 1));
	}
}
