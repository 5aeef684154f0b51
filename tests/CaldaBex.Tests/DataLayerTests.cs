// DatalayerClass: the .calmevel file and its ciphers as the import joins them, and the date,
// letter, zoom-level and percent rules its callers depend on.
using DotNetBrowser.Zoom;
using ExamImport;
using Xunit;

namespace CaldaBex.Tests;

/// <summary>
/// xUnit builds a new instance for every test case, so each case gets its own DatalayerClass.
/// </summary>
public class DataLayerTests
{
	readonly DatalayerClass dl = new DatalayerClass();

	[Fact]
	public async Task ImportedExamFileIsReadBackAndListed()
	{
		// The import writes to the database, so this test needs the private application-data
		// folder DemoExam sets up. That folder comes from process-wide environment variables,
		// which is why the assembly turns off parallel test runs.
		string appData = DemoExam.UseFreshAppData();
		string original = Path.Combine(appData, "demo.calmevel");
		File.WriteAllText(original, dl.EncryptString(DemoExam.Xml()));
		// As MainWindow.onOpenFile: copy under a unique name, decrypt, parse, save, list.
		string files = Path.Combine(appData, @"CalmeVel\files");
		Directory.CreateDirectory(files);
		// The file is copied under a unique folder name while the original name is kept. The
		// listing later checks both names apart.
		string copyName = dl.get_unique_string() + ".calmevel";
		File.Copy(original, Path.Combine(files, copyName));

		// The reader reports failure as a string starting with "Error:" instead of throwing, so
		// that string doubles as the assertion message.
		string xml = await Task.Run(() => dl.decrpt_xml_file(Path.Combine(files, copyName)));
		Assert.False(xml.StartsWith("Error:"), xml);
		var parser = new ExamXmlParser();
		var parsed = await parser.ParseExamXmlAsync(xml);
		// The test treats a null Item3 as a clean parse before passing Item1, Item2 and Item4 on
		// to SaveExamFile.
		Assert.Null(parsed.Item3);
		var saved = parser.SaveExamFile(parsed.Item1, parsed.Item2, "demo.calmevel", copyName, parsed.Item4);

		Assert.True(saved.Item1);
		// Filter 0 lists every file type, and the fresh database starts empty, so the single
		// imported row must be the one saved.
		ExamFileViewModel row = Assert.Single(new MainModel().GetAllAddedFiles(0));
		Assert.Equal(saved.Item2, row.file_id);
		// These values come from the demo XML: code DX-100, type 2 (demo) and total 6 questions.
		Assert.Equal(("demo.calmevel", copyName, "DX-100", 2, 6), (row.file_name, row.file_folder_name, row.file_code, row.file_type, row.file_quesions));
		// The added date as the Properties window reads it.
		Assert.Equal(DateTime.Today, dl.UnixTimeStampToDateTime(Convert.ToInt64(row.file_added_date)).Date);
	}

	[Theory]
	[InlineData("empty")]
	[InlineData("plain XML")]
	[InlineData("cut in half")]
	[InlineData("one character changed")]
	[InlineData("made with the other cipher")]
	public async Task DamagedFileGivesError(string damage)
	{
		string good = dl.EncryptString(DemoExam.Xml());
		// Each case damages a valid cipher text differently. "one character changed" swaps
		// position 40 for 'B' if it holds 'A', else for 'A', so the text always differs. The
		// default case uses the second cipher, which the file reader must reject.
		string text = damage switch
		{
			"empty" => "",
			"plain XML" => DemoExam.Xml(),
			"cut in half" => good.Substring(0, good.Length / 2),
			"one character changed" => good.Substring(0, 40) + (good[40] == 'A' ? 'B' : 'A') + good.Substring(41),
			_ => dl.Encrypted(DemoExam.Xml()),
		};
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".calmevel");
		File.WriteAllText(path, text);
		try
		{
			// The async and sync readers must agree on every kind of damage.
			Assert.StartsWith("Error:", await dl.decrpt_xml_file(path));
			Assert.StartsWith("Error:", dl.decrpt_xml_file_sync(path));
		}
		finally
		{
			File.Delete(path);
		}
	}

	[Fact]
	public async Task MissingFileGivesError()
	{
		// The folder part is a fresh GUID, so both the folder and the file are missing.
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "gone.calmevel");
		Assert.StartsWith("Error:", await dl.decrpt_xml_file(path));
		Assert.StartsWith("Error:", dl.decrpt_xml_file_sync(path));
	}

	[Theory]
	[InlineData(null)]
	[InlineData("")]
	[InlineData("not base64!")]
	[InlineData("c2hvcnQ=")]
	public void CiphersAnswerFailureWithoutThrowing(string text)
	{
		// The two ciphers fail differently: DecryptString gives "error", Decrypted gives an empty
		// string. The inputs cover null, empty, non-Base64 text and valid Base64 that is no cipher
		// text.
		Assert.Equal("error", dl.DecryptString(text));
		Assert.Equal("", dl.Decrypted(text));
	}

	[Fact]
	public void SecondCipherKeepsTheProxyPasswordAndIsDistinct()
	{
		// OptionsWindow saves Encrypted(password) and shows Decrypted of it.
		string stored = dl.Encrypted("pa|ss wörd");
		Assert.Equal("pa|ss wörd", dl.Decrypted(stored));
		// The first cipher cannot read the second's output, so a stored proxy password cannot be
		// mixed up with file or date cipher texts.
		Assert.Equal("error", dl.DecryptString(stored));
	}

	[Fact]
	public void StoredExpiryIsReadAsTicks()
	{
		// Activation stores EncryptString of ticks; MainModel.decrypt_date and Start read it back.
		var expiry = new DateTime(2020, 3, 4, 5, 6, 7);
		var model = new MainModel();

		// decrypt_date gives null, not an exception, for text it cannot decrypt.
		Assert.Equal(expiry, model.decrypt_date(dl.EncryptString(expiry.Ticks.ToString())));
		Assert.Null(model.decrypt_date("damaged"));
	}

	[Fact]
	public void OlderDateTextIsMigratedToTicks()
	{
		// recover_session_times: fix_time(text).Item1, then its Ticks, then UnixTimeStampToDateTime.
		var written = new DateTime(2019, 11, 23, 14, 30, 15);
		// Both the current culture's default date text and a fixed year-first form must parse to
		// the same moment.
		foreach (string text in new[] { written.ToString(), "2019-11-23 14:30:15" })
		{
			var fixedTime = dl.fix_time(text);
			Assert.True(fixedTime.Item2, text);
			// The value passed in is Ticks, so UnixTimeStampToDateTime must read its argument as
			// ticks to give the written time back.
			Assert.Equal(written, dl.UnixTimeStampToDateTime(fixedTime.Item1.Ticks));
		}
	}

	[Theory]
	[InlineData(null)]
	[InlineData("")]
	[InlineData("error")]
	public void UnreadableOlderDateGivesNoDate(string text)
	{
		// Unreadable text gives (DateTime.MinValue, false), and callers test Item2 before using
		// the date.
		var fixedTime = dl.fix_time(text);
		Assert.False(fixedTime.Item2);
		Assert.Equal(DateTime.MinValue, fixedTime.Item1);
	}

	[Theory]
	[InlineData(0, "A")]
	[InlineData(1, "B")]
	[InlineData(25, "Z")]
	public void AnswerLetterByPosition(int index, string letter)
	{
		// Positions are zero-based: 0 gives A and 25 gives Z.
		Assert.Equal(letter, dl.getAlphabet(index));
	}

	[Theory]
	[InlineData(67, Level.P67)]
	[InlineData(75, Level.P75)]
	[InlineData(9, Level.P90)]
	[InlineData(90, Level.P90)]
	[InlineData(11, Level.P100)]
	[InlineData(100, Level.P100)]
	[InlineData(13, Level.P110)]
	[InlineData(110, Level.P110)]
	[InlineData(15, Level.P125)]
	[InlineData(125, Level.P125)]
	[InlineData(150, Level.P150)]
	[InlineData(0, Level.P100)]
	public void TextSizeGivesZoomLevel(int size, Level level)
	{
		// GetLevel accepts both small sizes (9, 11, 13, 15) and percents (67 to 150). For example,
		// 11 and 100 both give P100. A size of 0 falls back to P100.
		Assert.Equal(level, dl.GetLevel(size));
	}

	[Theory]
	[InlineData(3, 2, 67)]
	[InlineData(8, 5, 62)]
	[InlineData(8, 7, 88)]
	[InlineData(4, 4, 100)]
	[InlineData(0, 0, 0)]
	public void SectionPercentAsTheResultWindowRoundsIt(int total, int correct, long percent)
	{
		// The expected values follow round-half-to-even: 5 of 8 is 62.5 and gives 62, while 7 of 8
		// is 87.5 and gives 88. 2 of 3 is 66.67 and gives 67. 0 of 0 gives 0 rather than a
		// division error.
		Assert.Equal(percent, dl.calculate_topic_prec(total, correct));
	}
}
