// Shared test data: a demo exam (type 2) with two topics and one question of each type 1 to 6,
// in the XML form the parser reads, and a private application-data folder holding the shipped
// first-run database.
using System.Reflection;
using CaldaBex;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CaldaBex.Tests;

public static class DemoExam
{
	public const string Png = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

	static string Map => "<![CDATA[<map img=\"" + Png + "\"><m id=\"1\" x1=\"0\" y1=\"0\" x2=\"1\" y2=\"1\" t=\"1\"/><m id=\"2\" x1=\"0\" y1=\"0\" x2=\"1\" y2=\"1\" t=\"2\"/><c start=\"1\" stop=\"2\"/></map>]]>";

	static string Question(int type, int id, string topic, string answers, string map = "") =>
		$"<question type=\"{type}\" status=\"1\" nQuestionId=\"q{id}\" nQuestionNum=\"{id}\" nTopicId=\"{topic}\">" +
		$"<qcontent><![CDATA[<p>Question text {id}</p>]]></qcontent><map>{map}</map>" +
		$"<explanation><![CDATA[Because {id}]]></explanation>{answers}</question>";

	/// <summary>The exam XML; <paramref name="type"/> 2 is a demo file, 1 a premium one.</summary>
	public static string Xml(int type = 2, long dbExamId = 4242) =>
		$"<exam code=\"DX-100\" vendor=\"DemoVendor\" description=\"Demo exam\" version=\"1.0\" nExamId=\"DX100\" dbExamId=\"{dbExamId}\" total=\"6\" type=\"{type}\" nExamLink=\"https://vendor.example/buy\">" +
		"<topic nTopicId=\"5501\" nTopicNum=\"1\" sDescription=\"Networking Basics\" sTotalQuestions=\"3\"><![CDATA[<p>Overview one</p>]]></topic>" +
		"<topic nTopicId=\"5502\" nTopicNum=\"2\" sDescription=\"Security\" sTotalQuestions=\"3\"><![CDATA[<p>Overview two</p>]]></topic>" +
		Question(1, 1, "5501", "<answer correct=\"0\" nAnswerId=\"a11\">Alpha</answer><answer correct=\"1\" nAnswerId=\"a12\">Beta</answer><answer correct=\"0\" nAnswerId=\"a13\">Gamma</answer>") +
		Question(2, 2, "5501", "<answer correct=\"1\" nAnswerId=\"a21\">Red</answer><answer correct=\"1\" nAnswerId=\"a22\">Green</answer><answer correct=\"0\" nAnswerId=\"a23\">Blue</answer>") +
		Question(3, 3, "5501", "<answer correct=\"1\" nAnswerId=\"a31\">Piece 1 on target 2</answer>", Map) +
		Question(4, 4, "5502", "<answer correct=\"1\" nAnswerId=\"a41\">Area 1</answer>", Map) +
		Question(5, 5, "5502", "<answer correct=\"1\" nAnswerId=\"a51\">router</answer>") +
		Question(6, 6, "5502", "<answer correct=\"1\" nAnswerId=\"a61\">Run the lab</answer>") +
		"</exam>";

	/// <summary>
	/// Points the application-data folder at a new temporary folder and writes the shipped
	/// database there, as the main window does on a first run; returns the folder.
	/// </summary>
	public static string UseFreshAppData()
	{
		string root = Path.Combine(Path.GetTempPath(), "caldabex-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(root);
		Environment.SetEnvironmentVariable("HOME", root);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
		string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		using Stream db = typeof(MainModel).Assembly.GetManifestResourceStream("CaldaBex.MainDB.db");
		using FileStream file = File.Create(Path.Combine(appData, "CalmeVel\\MainDB.db"));
		db.CopyTo(file);
		return appData;
	}
}
