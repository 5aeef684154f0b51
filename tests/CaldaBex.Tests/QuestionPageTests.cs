// Question pages: the page the exam window assembles for each question type, and what the page's
// scripts report back through window.dotNetMessage.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ExamImport;
using ImageResources;
using Newtonsoft.Json.Linq;
using QuestionRendering;
using Xunit;

namespace CaldaBex.Tests;

/// <summary>
/// The pages are built from the demo exam as the exam window would build them. Answer reporting is
/// tested by feeding DotNetMessage the JSON a page would send.
/// </summary>
public class QuestionPageTests
{
	/// <summary>
	/// Loads the demo exam as a demo file (type 2, exam 4242) and blocks on the task through
	/// Result.
	/// </summary>
	static List<XMLQuestionsListViewModel> Questions(SessionExamViewModel session)
	{
		ExamFileViewModel file = new ExamFileViewModel { file_type = 2, file_exam_id = 4242 };
		var result = new ExamXmlParser().LoadExamFileAsync(DemoExam.Xml(), session, file).Result;
		Assert.Null(result.Item4);
		return result.Item1;
	}

	// The question page as ExamWindow.QuestionView.cs assembles it.
	static string Page(XMLQuestionsListViewModel q, int index, SessionExamViewModel session)
	{
		// The page is the asset style and script tags in the head, then the question, answers and
		// explanation blocks in that order.
		EmbeddedImageProvider pageAssets = new EmbeddedImageProvider();
		QuestionHtmlRenderer pageRenderer = new QuestionHtmlRenderer();
		// Each answer is copied into the AnswersList shape the renderer takes, keeping the user's
		// choice and the session's answer id.
		List<AnswersList> allAnswers = q.XMLAnswer.Select(item => new AnswersList { nQuestionId = q.question_unique_id, qAnswerContent = item.answer_html, aAnswerId = item.answer_unique_id, qCorrect = item.answer_correct, selectedCorrect = item.answer_user_correct, AnswerId = item.answer_id }).ToList();
		return "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" + pageAssets.GetStyleTag() + pageAssets.GetScriptTag() + "</head><body style=\"font-size:11pt; \">" +
			pageRenderer.BuildQuestionHtml(q.question_html, q.question_type, q.question_unique_id, q.question_map, index, session) +
			pageRenderer.BuildAnswerHtml(q.question_type, q.question_unique_id, allAnswers, q.question_map, q.question_map_user, session) +
			pageRenderer.BuildExplanationHtml(q.question_explaination, q.question_type, q.question_unique_id, allAnswers, session) + "</body></html>";
	}

	[Theory]
	[InlineData(1, 1, true)]
	[InlineData(2, 1, true)]
	[InlineData(3, 1, true)]
	[InlineData(4, 1, true)]
	[InlineData(5, 1, true)]
	[InlineData(6, 1, true)]
	[InlineData(1, 2, true)]
	[InlineData(2, 2, true)]
	[InlineData(3, 2, true)]
	[InlineData(4, 2, true)]
	[InlineData(5, 2, true)]
	[InlineData(6, 2, true)]
	[InlineData(1, 3, false)]
	[InlineData(2, 3, false)]
	public void PageHoldsScriptsQuestionAndAnswers(int type, long session_type, bool posts)
	{
		// With no shuffle and take 6, all six questions load in file order, so each type can be
		// picked by Single.
		SessionExamViewModel session = new SessionExamViewModel { session_type = session_type, session_take_questions = 6 };
		List<XMLQuestionsListViewModel> list = Questions(session);
		XMLQuestionsListViewModel q = list.Single(p => p.question_type == type);
		string page = Page(q, list.IndexOf(q), session);

		// jQuery, then jQuery UI, inline in the first script block, which nothing closes early.
		int first_close = page.IndexOf("</script>");
		// InRange checks order: the jQuery banner sits after the first script tag and before its
		// close, and the jQuery UI banner sits after the jQuery one.
		Assert.InRange(page.IndexOf("jQuery v1.10.2"), page.IndexOf("<script>"), first_close);
		Assert.InRange(page.IndexOf("jQuery UI - v1.8.20"), page.IndexOf("jQuery v1.10.2"), first_close);
		Assert.Contains("Question text " + type, page);
		foreach (XMLAnswerViewModel answer in q.XMLAnswer)
		{
			Assert.Contains(answer.answer_html, page);
		}
		// Session types 1 and 2 post answers back to .NET; type 3 does not.
		Assert.Equal(posts, page.Contains("window.dotNetMessage.get_message(JSON.stringify(myAnswerObject))"));
		if (type == 3)
		{
			Assert.Contains(".draggable(", page);
			Assert.Contains(".droppable(", page);
		}
	}

	[Fact]
	public void ChoicesSentByThePageAreRecordedAndShownAgain()
	{
		SessionExamViewModel session = new SessionExamViewModel { session_type = 1, session_take_questions = 6 };
		// RecordAnswer is checked through GlobalVar.Questions_List. It is set first so that q is
		// the object the message updates.
		GlobalVar.Questions_List = Questions(session);
		XMLQuestionsListViewModel q = GlobalVar.Questions_List.Single(p => p.question_type == 2);
		// The user picks a21 and a23. a23 is a wrong option, so a_is_correct is false even though
		// a21 is right.
		string json = "{\"q_id\":\"q2\",\"q_index\":\"1\",\"q_type\":\"2\",\"a_is_correct\":false,\"answers\":[" +
			"{\"answer_id\":\"a21\",\"answer_correct\":\"correct\",\"answer_by_user\":true}," +
			"{\"answer_id\":\"a22\",\"answer_correct\":\"correct\",\"answer_by_user\":false}," +
			"{\"answer_id\":\"a23\",\"answer_correct\":\"\",\"answer_by_user\":true}]}";

		// The result lists the picked options by letter: positions 0 and 2 give "AC".
		Assert.Equal("AC", new DotNetMessage().RecordAnswer(JObject.Parse(json)));

		Assert.True(q.question_answered);
		Assert.False(q.question_user_answer_correct);
		Assert.Equal(new bool?[] { true, false, true }, q.XMLAnswer.Select(a => a.answer_user_correct));
		// All three answer entries are kept in question_map_user, picked or not.
		Assert.Equal(3, JObject.Parse(q.question_map_user)["answers"].Count());
		// Shown again, the page checks the two choices.
		Assert.Equal(2, Page(q, 1, session).Split(" checked />").Length - 1);
	}

	// An explanation's own links and images keep their addresses; only a bare address is made a link.
	[Fact]
	public void ExplanationLinksOnlyBareAddresses()
	{
		SessionExamViewModel session = new SessionExamViewModel { session_type = 3, session_take_questions = 6 };
		XMLQuestionsListViewModel q = Questions(session).Single(p => p.question_type == 1);
		q.question_explaination = "<p>See <a href=\"https://docs.example/a\">https://docs.example/a</a> <img src=\"https://img.example/b.png\"> or https://more.example/c</p>";

		// The bare address is wrapped in a single-quoted anchor, while the existing href and img
		// src are left as they were.
		Assert.Contains("<p>See <a href=\"https://docs.example/a\">https://docs.example/a</a> <img src=\"https://img.example/b.png\"> or <a href='https://more.example/c'>https://more.example/c</a></p>", Page(q, 0, session));
	}

	// The renderer's twin in Quiz.Rendering wraps a drag-drop or hot-spot question whose map is
	// unreadable as it stands.
	[Theory]
	[InlineData(3)]
	[InlineData(4)]
	public void TwinWrapsQuestionsWithoutAMap(int type)
	{
		// "not a map" cannot be read as a map, so only the plain question wrapper is expected at
		// the end of the output.
		string html = new Quiz.Rendering.QuestionRenderer().WrapQuestionHtml("<p>Question</p>", type, "q", "not a map", 0, new SessionExamViewModel { session_type = 1 });

		Assert.EndsWith("<div id=\"q\"><p>Question</p></div>", html);
	}

	// A review page (session type 3, as History's Exam Answers sets) shows the user's own picks,
	// marks each correct option's label correct and each wrong pick's label incorrect. Type 1 has
	// the wrong pick after the correct option, type 2 misses one correct option.
	[Theory]
	[InlineData(1, new[] { false, false, true })]
	[InlineData(2, new[] { true, false, true })]
	public void ReviewPagesKeepTheUsersPicksAndMarkThem(int type, bool[] picks)
	{
		// Session type 3 is the review page, where the user's picks are shown and marked rather
		// than posted.
		SessionExamViewModel session = new SessionExamViewModel { session_type = 3, session_take_questions = 6 };
		XMLQuestionsListViewModel q = Questions(session).Single(p => p.question_type == type);
		for (int i = 0; i < picks.Length; i++)
		{
			q.XMLAnswer[i].answer_user_correct = picks[i];
		}

		// The page has to run to set the checked states and label classes, so RunPage executes it
		// outside .NET.
		JArray inputs = RunPage(Page(q, 0, session));

		for (int i = 0; i < picks.Length; i++)
		{
			Assert.Equal(picks[i], (bool)inputs[i]["checked"]);
			// "incorrect" also ends with "correct", so one EndsWith search finds either mark. For
			// type 1 (correct 0,1,0; picks false,false,true), the labels give null, "correct",
			// "incorrect".
			string mark = q.XMLAnswer[i].answer_correct == 1 ? "correct" : picks[i] ? "incorrect" : null;
			Assert.Equal(mark, ((string)inputs[i]["label"]).Split(' ').FirstOrDefault(c => c.EndsWith("correct")));
		}
	}

	// Runs the page's scripts in jsdom through tests/page/run.js; returns each choice input's
	// checked state and label classes.
	static JArray RunPage(string page, [CallerFilePath] string here = "")
	{
		// The page goes into a temporary file whose path is passed to node.
		string file = Path.GetTempFileName();
		File.WriteAllText(file, page);
		// CallerFilePath gives this source file's path, so run.js is found in tests/page relative
		// to the source tree. node has to be on the PATH.
		ProcessStartInfo start = new ProcessStartInfo("node", new[] { Path.Combine(Path.GetDirectoryName(here), "..", "page", "run.js"), file }) { RedirectStandardOutput = true };
		using Process node = Process.Start(start);
		// Standard output is read to the end before WaitForExit. Waiting first could stall once a
		// large output fills the pipe.
		string output = node.StandardOutput.ReadToEnd();
		node.WaitForExit();
		// run.js is expected to print a JSON array with one object per choice input.
		return JArray.Parse(output);
	}

	[Theory]
	[InlineData(3, "[\"target-2_result-1\"]", true, true, "[DRAG DROP]")]
	[InlineData(3, "[]", false, false, "[DRAG DROP]")]
	[InlineData(4, "[\"1\"]", true, true, "[HOT SPOT]")]
	[InlineData(5, "\"router\"", true, true, "[FILL BLANK]")]
	[InlineData(5, "\"\"", false, false, "[FILL BLANK]")]
	[InlineData(6, "[]", true, true, "[SIMULATION]")]
	public void OtherTypesRecordWhetherAnswered(int type, string answers, bool correct, bool answered, string row)
	{
		GlobalVar.Questions_List = Questions(new SessionExamViewModel { session_type = 2, session_take_questions = 6 });
		XMLQuestionsListViewModel q = GlobalVar.Questions_List.Single(p => p.question_type == type);
		// The message has the shape a page posts, with the answers value varied per question type.
		string json = "{\"q_id\":\"q" + type + "\",\"q_index\":\"0\",\"q_type\":\"" + type + "\",\"a_is_correct\":" + correct.ToString().ToLower() + ",\"answers\":" + answers + "}";

		// The return value is the row text for the question type, not the letters returned for
		// choice questions.
		Assert.Equal(row, new DotNetMessage().RecordAnswer(JObject.Parse(json)));

		Assert.Equal(answered, q.question_answered);
		Assert.Equal(correct, q.question_user_answer_correct);
		// The answers value is kept verbatim under "answers" in question_map_user.
		Assert.Equal(answers, JObject.Parse(q.question_map_user)["answers"].ToString(Newtonsoft.Json.Formatting.None));
	}
}
