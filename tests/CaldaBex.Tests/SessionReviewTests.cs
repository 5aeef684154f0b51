// Reviewing an ended session from History: ResultWindow's Exit stores session_json and
// HistoryWindow hands it, with session_type set to 3, to ExamXmlParser.ParseSessionQuestionsAsync.
// Exit builds that JSON inside a WPF handler, so these tests build the same shape here.
using System.Text;
using CaldaBex;
using ExamImport;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaldaBex.Tests;

public class SessionReviewTests
{
	// One session_json entry as ResultWindow's Exit writes it: the note Base64 of UTF-8 or "",
	// q_usr_map only for types 3, 4 and 5, JSON null where the value is null.
	static JObject Entry(int id, string uid, int type, bool correct, bool answered, bool? marked, string note, string map, params (int? id, string uid, bool? chosen)[] answers) =>
		new JObject(
			new JProperty("q_id", id),
			new JProperty("q_u_id", uid),
			new JProperty("q_t", type),
			new JProperty("q_usr_corr", correct),
			new JProperty("q_usr_answered", answered),
			new JProperty("q_usr_mark", marked),
			new JProperty("q_usr_note", note == "" ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(note))),
			new JProperty("q_usr_map", type == 3 || type == 4 || type == 5 ? map : null),
			new JProperty("answers", new JArray(answers.Select(a => new JObject(new JProperty("a_id", a.id), new JProperty("a_u_id", a.uid), new JProperty("a_usr", a.chosen))))));

	static Task<Tuple<List<XMLQuestionsListViewModel>, List<XMLSectionViewModel>, XMLExamDetailViewModel, string>> Review(params JObject[] entries) =>
		new ExamXmlParser().ParseSessionQuestionsAsync(DemoExam.Xml(), new SessionExamViewModel
		{
			session_type = 3,
			session_json = new JObject(new JProperty("question", new JArray(entries))).ToString()
		});

	[Fact]
	public async Task EndedSessionComesBackWithTheUsersStateInSessionOrder()
	{
		const string dragMap = "{\"answers\":[\"1-2\"]}";
		var (questions, topics, exam, error) = await Review(
			Entry(1, "q3", 3, true, true, true, "Prüfen ✓", dragMap, (1, "a31", null)),
			Entry(2, "q1", 1, false, true, null, "", null, (3, "a11", true), (1, "a12", false), (2, "a13", null)),
			Entry(3, "q5", 5, false, false, false, "", null, (1, "a51", null)),
			Entry(4, "q2", 2, true, true, null, "two", null, (1, "a21", true), (2, "a22", true), (3, "a23", false)));

		Assert.Null(error);
		Assert.Equal(2, topics.Count);
		Assert.Equal("DX-100", exam.exam_code);
		Assert.Equal(new[] { "q3", "q1", "q5", "q2" }, questions.Select(q => q.question_unique_id));
		Assert.Equal(new int?[] { 1, 2, 3, 4 }, questions.Select(q => q.question_id));
		Assert.Equal(new[] { true, true, false, true }, questions.Select(q => q.question_answered));
		Assert.Equal(new bool?[] { true, null, false, null }, questions.Select(q => q.question_marked));
		Assert.Equal(new bool?[] { true, null, null, true }, questions.Select(q => q.question_noted));
		Assert.Equal(new[] { "Prüfen ✓", "", "", "two" }, questions.Select(q => q.question_comment));
		// The stored result wins over session type 3's starting value of true.
		Assert.Equal(new[] { true, false, false, true }, questions.Select(q => q.question_user_answer_correct));
		Assert.Equal(dragMap, questions[0].question_map_user);
		Assert.Null(questions[2].question_map_user);

		// Choice answers get back their display ids and choices, and the page map follows the ids.
		var q1 = questions[1];
		Assert.Equal(new int?[] { 3, 1, 2 }, q1.XMLAnswer.Select(a => a.answer_id));
		Assert.Equal(new bool?[] { true, false, false }, q1.XMLAnswer.Select(a => a.answer_user_correct));
		var map = JObject.Parse(q1.question_map_user)["answers"];
		Assert.Equal(new[] { "a12", "a13", "a11" }, map.Select(a => (string)a["answer_id"]));
		Assert.Equal(new[] { false, false, true }, map.Select(a => (bool)a["answer_by_user"]));
	}

	[Fact]
	public async Task AnAnswerStoredWithoutItsDisplayIdIsReportedAsAnError()
	{
		// Exit writes a_id null for an answer never numbered at start (the demo path numbers none).
		var (_, _, _, error) = await Review(
			Entry(1, "q1", 1, false, true, null, "", null, (null, "a11", true), (null, "a12", null), (null, "a13", null)));

		Assert.NotNull(error);
	}
}
