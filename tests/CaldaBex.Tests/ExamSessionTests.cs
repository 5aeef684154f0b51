// The exam window's session data outside WPF: which questions LoadExamFileAsync gives a new
// session, and a saved session read back by ParseSessionQuestionsAsync.
using System.Text;
using ExamImport;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaldaBex.Tests;

public class ExamSessionTests
{
	static readonly ExamFileViewModel DemoRow = new ExamFileViewModel { file_type = 2, file_exam_id = 4242 };

	static SessionExamViewModel Session(string sections, string range, int take, int shuffle) => new SessionExamViewModel
	{
		session_type = 2,
		session_take_questions = take,
		session_range = range,
		session_shuffle_questions = shuffle,
		session_selected_sections = sections?.Split(',').Select(s => new SessionSectionsListViewModel { sec_unique_id = s }).ToList()
	};

	static async Task<List<XMLQuestionsListViewModel>> Load(SessionExamViewModel session)
	{
		var result = await new ExamXmlParser().LoadExamFileAsync(DemoExam.Xml(), session, DemoRow);
		Assert.Null(result.Item4);
		// Every selection renumbers the session 1..n, the row order the window relies on.
		Assert.Equal(Enumerable.Range(1, result.Item1.Count), result.Item1.Select(q => q.question_id.Value));
		return result.Item1;
	}

	[Theory]
	[InlineData(null, null, 6, "q1,q2,q3,q4,q5,q6")]   // all, in file order
	[InlineData(null, null, 3, "q1,q2,q3")]            // the first N
	[InlineData(null, null, 0, "")]                    // take 0: nothing
	[InlineData(null, "2|4", 1, "q2,q3,q4")]           // a range, both ends in; the count is ignored
	[InlineData("5502", null, 0, "q4,q5,q6")]          // a section (nTopicId)
	[InlineData("2,5", null, 0, "q2,q5")]              // question types 2 and 5
	[InlineData("5502,1", null, 0, "q4,q5,q6,q1")]     // a section then a type, in the order chosen
	public async Task NewSessionTakesTheChosenQuestionsInOrder(string sections, string range, int take, string expected)
	{
		var questions = await Load(Session(sections, range, take, 0));
		Assert.Equal(expected, string.Join(",", questions.Select(q => q.question_unique_id)));
	}

	[Theory]
	[InlineData(null, 6, 6, "q1,q2,q3,q4,q5,q6")]   // all, reordered
	[InlineData(null, 3, 3, "q1,q2,q3,q4,q5,q6")]   // 3 drawn from all 6
	[InlineData("5501", 0, 3, "q1,q2,q3")]          // a section, reordered
	public async Task ShuffledSessionDrawsFromTheChosenQuestions(string sections, int take, int count, string pool)
	{
		var draws = new List<string>();
		for (int i = 0; i < 8; i++)
		{
			var ids = (await Load(Session(sections, null, take, 1))).Select(q => q.question_unique_id).ToList();
			Assert.Equal(count, ids.Distinct().Count());
			Assert.Subset(pool.Split(',').ToHashSet(), ids.ToHashSet());
			draws.Add(string.Join(",", ids));
		}
		// Eight draws all in one order would mean no shuffle (odds of 1 in 720^7 otherwise).
		Assert.True(draws.Distinct().Count() > 1);
	}

	[Fact]
	public async Task SavedSessionReadsBackAsSaved()
	{
		// A shuffled session of question types 1, 2, 3, 4 and 6 (not q5) with shuffled options,
		// then the user's work on it.
		var session = Session("1,2,3,4,6", null, 0, 1);
		session.session_shuffle_options = 1;
		var saved = await Load(session);
		foreach (var q in saved)
		{
			// A premium file's session numbers its options 1..n after the shuffle; the demo path
			// leaves them null, and only premium sessions are offered for resume.
			for (int i = 0; i < q.XMLAnswer.Count; i++)
				q.XMLAnswer[i].answer_id ??= i + 1;
			if (q.question_type == 1 || q.question_type == 2)
			{
				q.XMLAnswer[0].answer_user_correct = true;
				q.question_answered = true;
				q.question_user_answer_correct = q.XMLAnswer[0].answer_correct == 1;
			}
			else if (q.question_type >= 3 && q.question_type <= 5)
			{
				q.question_map_user = "{\"answers\":[\"1\"]}";
				q.question_answered = true;
				q.question_user_answer_correct = true;
			}
		}
		saved[0].question_marked = true;
		saved[1].question_marked = false;
		saved[1].question_comment = "Nöte: check é";
		saved[1].question_noted = true;

		// session_json as Save Session (OnSaveSessionClick) writes it: PredicateCache.BuildQuestionJson
		// with the note in Base64 of UTF-8. Both live in the WPF window, so the shape is built here.
		session.session_json = new JObject(new JProperty("question", new JArray(saved.Select(p => new JObject(
			new JProperty("q_id", p.question_id),
			new JProperty("q_u_id", p.question_unique_id),
			new JProperty("q_t", p.question_type),
			new JProperty("q_usr_corr", p.question_user_answer_correct),
			new JProperty("q_usr_answered", p.question_answered),
			new JProperty("q_usr_mark", p.question_marked),
			new JProperty("q_usr_note", p.question_comment == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(p.question_comment))),
			new JProperty("q_usr_map", p.question_type == 3 || p.question_type == 4 || p.question_type == 5 ? p.question_map_user : null),
			new JProperty("answers", new JArray(p.XMLAnswer.Select(x => new JObject(
				new JProperty("a_id", x.answer_id),
				new JProperty("a_u_id", x.answer_unique_id),
				new JProperty("a_usr", x.answer_user_correct)))))))))).ToString();

		var result = await new ExamXmlParser().ParseSessionQuestionsAsync(DemoExam.Xml(), session);

		Assert.Null(result.Item4);
		var back = result.Item1;
		Assert.Equal(saved.Select(q => (q.question_id, q.question_unique_id)), back.Select(q => (q.question_id, q.question_unique_id)));
		for (int i = 0; i < saved.Count; i++)
		{
			var s = saved[i];
			var b = back[i];
			Assert.Equal(s.question_answered, b.question_answered);
			Assert.Equal(s.question_user_answer_correct, b.question_user_answer_correct);
			if (s.question_type >= 3 && s.question_type <= 5)
				Assert.Equal(s.question_map_user, b.question_map_user);
			if (s.question_type == 1 || s.question_type == 2 || s.question_type == 6)
			{
				// The options come back in the session's order with the user's choices.
				Assert.Equal(s.XMLAnswer.Select(a => (a.answer_unique_id, a.answer_user_correct ?? false)),
					b.XMLAnswer.OrderBy(a => a.answer_id).Select(a => (a.answer_unique_id, a.answer_user_correct.Value)));
			}
		}
		Assert.True(back[0].question_marked);
		Assert.False(back[1].question_marked);
		Assert.Equal("Nöte: check é", back[1].question_comment);
		Assert.True(back[1].question_noted);
		Assert.Null(back[2].question_noted);
	}
}
