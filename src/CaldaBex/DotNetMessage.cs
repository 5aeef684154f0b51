/*
 * The object the exam and answers windows put on each question page as window.dotNetMessage. The
 * page scripts of QuestionHtmlRenderer send every answer to get_message as JSON:
 * {q_id, q_index, q_type, a_is_correct, answers}, where answers holds one
 * {answer_id, answer_correct, answer_by_user} per option for types 1 and 2, the dropped or clicked
 * ids for types 3 and 4, the typed text for type 5, and nothing for type 6, whose page posts a
 * correct answer as soon as it is shown.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaldaBex
{
	public class DotNetMessage
	{
		DatalayerClass DataLayer = new DatalayerClass();

		/// <summary>
		/// Records the answer on its question in GlobalVar.Questions_List, then hands the row's new
		/// answer text to the open exam window. Change_obl_val queues the change on the window's
		/// dispatcher with BeginInvoke, so this never waits for the UI thread.
		/// </summary>
		public void get_message(string json)
		{
			JObject message = JObject.Parse(json);
			string answer_string = RecordAnswer(message);
			if (answer_string != null)
			{
				ShowAnswer(Convert.ToInt32(message["q_index"].ToString()), answer_string);
			}
		}

		/// <summary>
		/// Stores the message on the question whose unique id is q_id and returns the text the exam
		/// window shows in that question's Answer column: the letters of the chosen options for types
		/// 1 and 2, a tag for the other types. Returns null when no question has that id.
		/// </summary>
		internal string RecordAnswer(JObject message)
		{
			string q_id = message["q_id"].ToString();
			XMLQuestionsListViewModel question = GlobalVar.Questions_List.Where(p => p.question_unique_id == q_id).FirstOrDefault();
			if (question == null)
			{
				return null;
			}
			JToken answers = message["answers"];
			string answer_string = "";
			question.question_map_user = message.ToString(Formatting.None);
			question.question_user_answer_correct = (bool)message["a_is_correct"];
			if (question.question_type == 1 || question.question_type == 2)
			{
				// Each option keeps the user's choice, and the letters follow the options' positions,
				// as the exam window builds them from question_map_user.
				question.question_answered = false;
				int alpha_index = 0;
				foreach (JToken item in answers.Children())
				{
					bool answer_by_user = (bool)item["answer_by_user"];
					string answer_id = item["answer_id"].ToString();
					foreach (XMLAnswerViewModel answer in question.XMLAnswer.Where(p => p.answer_unique_id == answer_id))
					{
						answer.answer_user_correct = answer_by_user;
					}
					if (answer_by_user)
					{
						question.question_answered = true;
						answer_string += DataLayer.getAlphabet(alpha_index);
					}
					alpha_index++;
				}
			}
			else
			{
				// An id array or a text counts once it is not empty; a simulation is done once shown.
				if (answers.Type == JTokenType.Array)
				{
					question.question_answered = answers.HasValues || question.question_type == 6;
				}
				else
				{
					question.question_answered = answers.ToString() != "";
				}
				if (question.question_type == 3)
				{
					answer_string = "[DRAG DROP]";
				}
				else if (question.question_type == 4)
				{
					answer_string = "[HOT SPOT]";
				}
				else if (question.question_type == 5)
				{
					answer_string = "[FILL BLANK]";
				}
				else if (question.question_type == 6)
				{
					answer_string = "[SIMULATION]";
				}
			}
			return answer_string;
		}

		/// <summary>
		/// The only use of the exam window here, kept apart so recording an answer needs no WPF.
		/// Nothing is shown when no exam window is open (the answers window uses this class too).
		/// </summary>
		void ShowAnswer(int index, string answer_string)
		{
			ExamWindow._ExamForm?.Change_obl_val(index, answer_string);
		}
	}
}
