/*
 * Supports the exam window with a selection test, per-section JSON summaries, hooks for the
 * embedded browser, per-question predicates and JSON builders. BuildSectionSummary binds a
 * SectionQuestionFilter to one section, runs three counts over the shared GlobalVar.Questions_List
 * and packs the results into a JObject. PredicateCache keeps one shared Instance and static
 * delegate fields, so delegates built from its methods can be created once and reused. Its browser
 * methods put a DotNetMessage object on each frame's window, send http and https links to the
 * system's default handler, and cancel navigation inside the app. The small filter classes each
 * carry one QuestionId and match a question by that id plus one state flag. XmlDecryptionContext
 * carries the owner window and a file path into a decryption call that returns a Task.
 */
using DotNetBrowser;
using DotNetBrowser.Browser;
using DotNetBrowser.Browser.Handlers;
using DotNetBrowser.Js;
using DotNetBrowser.Logging;
using DotNetBrowser.Navigation.Handlers;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace CaldaBex
{
    /// <summary>
    /// Interaction logic for ExamWindow.xaml
    /// </summary>
    public partial class ExamWindow : Window
    {
        /// <summary>
        /// Predicate form of the selection test: true when the question's nullable question_id
        /// equals targetQuestionId under C#'s lifted == rules, so a question without an id is compared
        /// without throwing.
        /// </summary>
        private bool IsSelectedQuestion(XMLQuestionsListViewModel question)
        {
            return question.question_id == targetQuestionId;
        }

        /// <summary>
        /// Spells out the same test: the id must have a value and that value must equal targetQuestionId.
        /// The single &amp; evaluates both sides, and neither side has side effects. Example: a
        /// null id gives GetValueOrDefault() of 0, so with targetQuestionId equal to 0 the left side is
        /// true, but HasValue is false and the result is false.
        /// </summary>
        private bool IsSelectedQuestionCopy(XMLQuestionsListViewModel question)
        {
            var b = question.question_id;
            var c = targetQuestionId;
            return (b.GetValueOrDefault() == c) & b.HasValue;
        }

        /// <summary>
        /// Builds one section's summary from the shared GlobalVar.Questions_List. Each Count walks
        /// the whole list once, so the method makes three full passes. Example: with 40 questions
        /// in the list, each Count visits all 40 and counts those its predicate accepts.
        /// </summary>
        private JObject BuildSectionSummary(XMLSectionViewModel section)
        {
            SectionQuestionFilter filter = new SectionQuestionFilter();
            // Set before the JObject is built, because filter.section is read directly for sec_id
            // and sec_name and the filter's predicates run during the counts below.
            filter.section = section;
            // sec_total_q counts with IsInSection. The value passed to calculate_topic_prec comes
            // from that count and IsCorrectInSection, passed in that order as its arguments.
            // Properties appear in the JObject in array order.
            return new JObject(new object[]
            {
                new JProperty ("sec_id",  filter.section.section_unique_id),
                new JProperty ("sec_name", filter.section.section_text),
                new JProperty ("sec_total_q", GlobalVar.Questions_List.Count(
            filter.IsInSection)),
                new JProperty ("sec_prec_correct", DataLayer.calculate_topic_prec(GlobalVar.Questions_List.Count(
            filter.IsInSection), GlobalVar.Questions_List.Count(
            filter.IsCorrectInSection)))
            });
        }

        /// <summary>
        /// Holds the methods used as delegates, with one shared target. Each static field starts
        /// null. Where code reads a field as field ?? (field = Instance.Method), the delegate is
        /// created on first use and reused after that instead of being allocated on every call. If
        /// two threads use a field for the first time together, the worst case is that two
        /// equivalent delegates are stored, because a reference write is atomic.
        /// </summary>
        private sealed class PredicateCache
        {
            /// <summary>
            /// Target for every instance method below. The class holds no instance state, so one
            /// shared object serves all callers.
            /// </summary>
            public static readonly PredicateCache Instance = new PredicateCache();
            /// <summary>
            /// These delegate types fit the signatures of SetDotNetMessage
            /// (Action&lt;FrameParameters&gt;) and OpenExternalLink
            /// (Func&lt;StartNavigationParameters, StartNavigationResponse&gt;) and of their Copy
            /// counterparts.
            /// </summary>
            public static Action<FrameParameters> SetDotNetMessageCache;
            public static Func<StartNavigationParameters, StartNavigationResponse> OpenExternalLinkCache;
            public static Action<FrameParameters> SetDotNetMessageCacheCopy;
            public static Func<StartNavigationParameters, StartNavigationResponse> OpenExternalLinkCacheCopy;
            /// <summary>
            /// Bool predicates and int? selectors over XMLQuestionsListViewModel. Their signatures
            /// fit the Is... tests and GetQuestionId... selectors below, which read a question's
            /// flags and its nullable id.
            /// </summary>
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache1;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache2;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache1;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache3;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache2;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache4;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache5;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache3;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache6;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache7;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache4;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache8;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache9;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache5;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache10;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache11;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache6;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache12;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache13;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache14;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache15;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache7;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache16;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache17;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache18;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache19;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache8;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache20;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache21;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache22;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache23;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache9;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache24;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache25;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache26;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache27;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache10;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache28;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache29;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache30;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache31;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache11;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache32;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache33;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache12;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache13;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache14;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache15;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache16;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache17;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache18;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache19;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache20;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache21;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache22;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache23;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache24;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache25;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache26;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache27;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache28;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache29;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache30;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache31;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache34;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache32;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache35;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache33;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache36;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache34;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache37;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache35;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache38;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache36;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache37;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache39;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache38;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache40;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache41;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache39;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache42;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache43;
            public static Func<XMLQuestionsListViewModel, int?> QuestionIdSelectorCache40;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache44;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache45;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache46;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache47;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache48;
            /// <summary>
            /// Filled by BuildQuestionJson on its first call, then reused for every later question
            /// it serialises.
            /// </summary>
            public static Func<XMLAnswerViewModel, JObject> AnswerJsonSelectorCache;
            public static Func<XMLQuestionsListViewModel, JObject> QuestionJsonSelectorCache;
            public static Func<XMLQuestionsListViewModel, bool> QuestionFilterCache49;
            /// <summary>
            /// Filled by BuildQuestionSummaryJson on its first call. It is kept apart from
            /// AnswerJsonSelectorCache even though both target methods emit the same shape.
            /// </summary>
            public static Func<XMLAnswerViewModel, JObject> AnswerJsonSelectorCacheCopy;
            public static Func<XMLQuestionsListViewModel, JObject> QuestionJsonSelectorCacheCopy;

            /// <summary>
            /// Exposes a DotNetMessage instance to page scripts as window.dotNetMessage.
            /// ExecuteJavaScript evaluates "window" in the frame, and .Result blocks the calling
            /// thread until the JS object is returned. Assigning a .NET object to one of its
            /// properties makes that object reachable from the page. A new DotNetMessage is created
            /// on every call, so each frame gets its own.
            /// </summary>
            internal void SetDotNetMessage(FrameParameters args)
            {
                args.Frame.ExecuteJavaScript<IJsObject>("window", false).Result.Properties["dotNetMessage"] = new DotNetMessage();
            }

            /// <summary>
            /// Answers every navigation request it receives. URLs starting with http: or https: are
            /// handed to the operating system, and the embedded browser is always told to ignore
            /// the request, so the page itself never moves. StartsWith is case-sensitive, so a URL
            /// beginning with "HTTP:" is not opened.
            /// </summary>
            internal StartNavigationResponse OpenExternalLink(StartNavigationParameters p)
            {
                if (p.Url.StartsWith("http:") || p.Url.StartsWith("https:"))
                {
                    // On .NET 6, UseShellExecute = true is what lets a URL be used as FileName:
                    // the shell opens it with the default browser. Process.Start throws if no
                    // handler can be started, and nothing here catches that.
                    Process.Start(new ProcessStartInfo { FileName = p.Url, UseShellExecute = true });
                }
                // Returned for every URL, including non-web schemes, so those navigations end with
                // no further action.
                return StartNavigationResponse.Ignore();
            }

            /// <summary>
            /// Same body as SetDotNetMessage: the given frame's window gets a fresh DotNetMessage.
            /// </summary>
            internal void SetDotNetMessageCopy(FrameParameters args)
            {
                args.Frame.ExecuteJavaScript<IJsObject>("window", false).Result.Properties["dotNetMessage"] = new DotNetMessage();
            }

            /// <summary>
            /// Same logic as OpenExternalLink: web links open in the system browser, and the
            /// embedded navigation is cancelled in every case.
            /// </summary>
            internal StartNavigationResponse OpenExternalLinkCopy(StartNavigationParameters p)
            {
                if (p.Url.StartsWith("http:") || p.Url.StartsWith("https:"))
                {
                    Process.Start(new ProcessStartInfo { FileName = p.Url, UseShellExecute = true });
                }
                return StartNavigationResponse.Ignore();
            }

            /// <summary>
            /// True only when question_marked equals true. Comparing with true makes a mark that is
            /// not set count as not marked.
            /// </summary>
            internal bool IsMarked(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            /// <summary>
            /// True only when question_noted equals true, so a note flag that is not set counts as
            /// not noted.
            /// </summary>
            internal bool IsNoted(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            /// <summary>
            /// Returns the nullable id unchanged. A question without an id yields null, and callers
            /// such as Select pass that null on.
            /// </summary>
            internal int? GetQuestionId(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            /// <summary>
            /// Negates question_answered. This and every IsUnansweredCopy variant below select the
            /// questions the user has not answered.
            /// </summary>
            internal bool IsUnanswered(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            /// <summary>
            /// GetQuestionIdCopy through GetQuestionIdCopy39 all return question_id unchanged, so
            /// each yields the same sequence as GetQuestionId.
            /// </summary>
            internal int? GetQuestionIdCopy(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsUnansweredCopy(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            /// <summary>
            /// IsMarkedCopy and its numbered variants apply the same == true test as IsMarked.
            /// </summary>
            internal bool IsMarkedCopy(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            internal int? GetQuestionIdCopy2(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsMarkedCopy2(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            /// <summary>
            /// IsNotedCopy and its numbered variants apply the same == true test as IsNoted.
            /// </summary>
            internal bool IsNotedCopy(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            internal int? GetQuestionIdCopy3(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsNotedCopy2(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            /// <summary>
            /// IsAnswerWrong and its Copy variants match every question whose correct flag is
            /// false. question_answered is not checked, so a question that was never answered also
            /// matches if its flag is false.
            /// </summary>
            internal bool IsAnswerWrong(XMLQuestionsListViewModel p)
            {
                return !p.question_user_answer_correct;
            }

            internal int? GetQuestionIdCopy4(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsAnswerWrongCopy(XMLQuestionsListViewModel p)
            {
                return !p.question_user_answer_correct;
            }

            /// <summary>
            /// IsAnswerCorrect and its Copy variants return question_user_answer_correct as it is,
            /// without looking at question_answered.
            /// </summary>
            internal bool IsAnswerCorrect(XMLQuestionsListViewModel p)
            {
                return p.question_user_answer_correct;
            }

            internal int? GetQuestionIdCopy5(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsAnswerCorrectCopy(XMLQuestionsListViewModel p)
            {
                return p.question_user_answer_correct;
            }

            internal bool IsUnansweredCopy2(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            internal bool IsUnansweredCopy3(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            internal bool IsUnansweredCopy4(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            internal int? GetQuestionIdCopy6(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsUnansweredCopy5(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            internal bool IsMarkedCopy3(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            internal bool IsMarkedCopy4(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            internal bool IsMarkedCopy5(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            internal int? GetQuestionIdCopy7(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsMarkedCopy6(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            internal bool IsNotedCopy3(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            internal bool IsNotedCopy4(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            internal bool IsNotedCopy5(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            internal int? GetQuestionIdCopy8(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsNotedCopy6(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            internal bool IsAnswerWrongCopy2(XMLQuestionsListViewModel p)
            {
                return !p.question_user_answer_correct;
            }

            internal bool IsAnswerWrongCopy3(XMLQuestionsListViewModel p)
            {
                return !p.question_user_answer_correct;
            }

            internal bool IsAnswerWrongCopy4(XMLQuestionsListViewModel p)
            {
                return !p.question_user_answer_correct;
            }

            internal int? GetQuestionIdCopy9(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsAnswerWrongCopy5(XMLQuestionsListViewModel p)
            {
                return !p.question_user_answer_correct;
            }

            internal bool IsAnswerCorrectCopy2(XMLQuestionsListViewModel p)
            {
                return p.question_user_answer_correct;
            }

            internal bool IsAnswerCorrectCopy3(XMLQuestionsListViewModel p)
            {
                return p.question_user_answer_correct;
            }

            internal bool IsAnswerCorrectCopy4(XMLQuestionsListViewModel p)
            {
                return p.question_user_answer_correct;
            }

            internal int? GetQuestionIdCopy10(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsAnswerCorrectCopy5(XMLQuestionsListViewModel p)
            {
                return p.question_user_answer_correct;
            }

            internal bool IsUnansweredCopy6(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            internal int? GetQuestionIdCopy11(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy12(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy13(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy14(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy15(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy16(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy17(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy18(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy19(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy20(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy21(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy22(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy23(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy24(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy25(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy26(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy27(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy28(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy29(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy30(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsUnansweredCopy7(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            internal int? GetQuestionIdCopy31(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsMarkedCopy7(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            internal int? GetQuestionIdCopy32(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsNotedCopy7(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            internal int? GetQuestionIdCopy33(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsAnswerWrongCopy6(XMLQuestionsListViewModel p)
            {
                return !p.question_user_answer_correct;
            }

            internal int? GetQuestionIdCopy34(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsAnswerCorrectCopy6(XMLQuestionsListViewModel p)
            {
                return p.question_user_answer_correct;
            }

            internal int? GetQuestionIdCopy35(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal int? GetQuestionIdCopy36(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsUnansweredCopy8(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            internal int? GetQuestionIdCopy37(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsUnansweredCopy9(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            internal bool IsMarkedCopy8(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            internal int? GetQuestionIdCopy38(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsMarkedCopy9(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            internal bool IsNotedCopy8(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            internal int? GetQuestionIdCopy39(XMLQuestionsListViewModel p)
            {
                return p.question_id;
            }

            internal bool IsNotedCopy9(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            internal bool IsNotedCopy10(XMLQuestionsListViewModel p)
            {
                return p.question_noted == true;
            }

            internal bool IsMarkedCopy10(XMLQuestionsListViewModel p)
            {
                return p.question_marked == true;
            }

            internal bool IsUnansweredCopy10(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            internal bool IsAnswerCorrectCopy7(XMLQuestionsListViewModel p)
            {
                return p.question_user_answer_correct;
            }

            /// <summary>
            /// Serialises one question with the user's state for the page. q_usr_map carries
            /// question_map_user only for question types 3, 4 and 5 and JSON null otherwise.
            /// Example: type 4 writes the map, type 1 writes null. answers holds one object per
            /// XMLAnswer entry in source order. A null XMLAnswer makes Select throw
            /// ArgumentNullException.
            /// </summary>
            internal JObject BuildQuestionJson(XMLQuestionsListViewModel p)
            {
                return new JObject(new object[]
                {
                    new JProperty("q_id", p.question_id),
                    new JProperty("q_u_id", p.question_unique_id),
                    new JProperty("q_t", p.question_type),
                    new JProperty("q_usr_corr", p.question_user_answer_correct),
                    new JProperty("q_usr_answered", p.question_answered),
                    new JProperty("q_usr_mark", p.question_marked),
                    new JProperty("q_usr_note", p.question_comment),
                    new JProperty("q_usr_map", p.question_type == 3 || p.question_type == 4 || p.question_type == 5 ? p.question_map_user : null),
                    new JProperty("answers", new JArray(p.XMLAnswer.Select(AnswerJsonSelectorCache ?? (AnswerJsonSelectorCache = Instance.BuildAnswerJson))))
                });
            }

            /// <summary>
            /// Emits exactly three keys per answer: both ids and the user's answer_user_correct
            /// value. Nothing else about the answer reaches the page.
            /// </summary>
            internal JObject BuildAnswerJson(XMLAnswerViewModel x)
            {
                return new JObject(new object[]
                {
                    new JProperty("a_id", x.answer_id),
                    new JProperty("a_u_id", x.answer_unique_id),
                    new JProperty("a_usr", x.answer_user_correct)
                });
            }

            internal bool IsUnansweredCopy11(XMLQuestionsListViewModel p)
            {
                return !p.question_answered;
            }

            /// <summary>
            /// Same shape as BuildQuestionJson, except that q_usr_answered is absent, so a consumer
            /// reading that key finds nothing in this object. Its answers go through
            /// BuildAnswerSummaryJson with a separately cached delegate. q_usr_map follows the same
            /// rule: the map is written only for types 3, 4 and 5.
            /// </summary>
            internal JObject BuildQuestionSummaryJson(XMLQuestionsListViewModel p)
            {
                return new JObject(new object[]
                {
                    new JProperty("q_id", p.question_id),
                    new JProperty("q_u_id", p.question_unique_id),
                    new JProperty("q_t", p.question_type),
                    new JProperty("q_usr_corr", p.question_user_answer_correct),
                    new JProperty("q_usr_mark", p.question_marked),
                    new JProperty("q_usr_note", p.question_comment),
                    new JProperty("q_usr_map", p.question_type == 3 || p.question_type == 4 || p.question_type == 5 ? p.question_map_user : null),
                    new JProperty("answers", new JArray(p.XMLAnswer.Select(AnswerJsonSelectorCacheCopy ?? (AnswerJsonSelectorCacheCopy = Instance.BuildAnswerSummaryJson))))
                });
            }

            /// <summary>
            /// Produces the same a_id, a_u_id and a_usr object as BuildAnswerJson.
            /// </summary>
            internal JObject BuildAnswerSummaryJson(XMLAnswerViewModel x)
            {
                return new JObject(new object[]
                {
                    new JProperty("a_id", x.answer_id),
                    new JProperty("a_u_id", x.answer_unique_id),
                    new JProperty("a_usr", x.answer_user_correct)
                });
            }
        }

        /// <summary>
        /// Carries the window and file path so that decryption can start from a parameterless,
        /// Task-returning method. Both fields must be set first: with a null Owner, DecryptXmlFile
        /// throws NullReferenceException.
        /// </summary>
        private sealed class XmlDecryptionContext
        {
            public ExamWindow Owner;
            public string EncryptedFilePath;

            /// <summary>
            /// Returns the task from DataLayer.decrpt_xml_file without awaiting it. The caller
            /// awaits it and receives the string result.
            /// </summary>
            internal Task<string> DecryptXmlFile()
            {
                return Owner.DataLayer.decrpt_xml_file(EncryptedFilePath);
            }
        }

        /// <summary>
        /// Binds a single QuestionId so that IsUnansweredForId can be used as a one-argument
        /// predicate. Example: with QuestionId 7, a question with id 7 and question_answered false
        /// matches. The same id already answered, any other id, or a null id all give false.
        /// </summary>
        private sealed class IncompleteFilter
        {
            public int QuestionId;

            internal bool IsUnansweredForId(XMLQuestionsListViewModel p)
            {
                return p.question_id == QuestionId && !p.question_answered;
            }
        }

        /// <summary>
        /// Same pattern for the mark: the id must equal QuestionId and question_marked must be
        /// true. A mark that is not set does not match.
        /// </summary>
        private sealed class MarkedFilter
        {
            public int QuestionId;

            internal bool IsMarkedForId(XMLQuestionsListViewModel p)
            {
                return p.question_id == QuestionId && p.question_marked == true;
            }
        }

        /// <summary>
        /// Matches only when the id equals QuestionId and question_noted is true. A null id or a
        /// note flag that is not set gives false.
        /// </summary>
        private sealed class NotedQuestionMatcher
        {
            public int QuestionId;

            internal bool IsNotedForId(XMLQuestionsListViewModel p)
            {
                return p.question_id == QuestionId && p.question_noted == true;
            }
        }

        /// <summary>
        /// Matches QuestionId with a false correct flag. question_answered is not checked, so an
        /// unanswered question with that id and a false flag also matches.
        /// </summary>
        private sealed class IncorrectFilter
        {
            public int QuestionId;

            internal bool IsWrongForId(XMLQuestionsListViewModel p)
            {
                return p.question_id == QuestionId && !p.question_user_answer_correct;
            }
        }

        /// <summary>
        /// Matches the questions of one section (question_topic_unique_id equal to the section's
        /// section_unique_id, as ResultWindow counts them), and of those the ones answered correctly.
        /// </summary>
        private sealed class SectionQuestionFilter
        {
            public XMLSectionViewModel section;

            internal bool IsInSection(XMLQuestionsListViewModel p) { return p.question_topic_unique_id == section.section_unique_id; }
            internal bool IsCorrectInSection(XMLQuestionsListViewModel p) { return IsInSection(p) && p.question_user_answer_correct; }
        }

        /// <summary>
        /// The next-question tests of GoToNextQuestion's three paths (this class and the two below,
        /// which name the same tests their own way): a question after boundary (the current
        /// question number) that is unanswered, marked, noted, answered incorrectly or answered
        /// correctly.
        /// </summary>
        private class IncompleteQuestionState
        {
            public int boundary;

            internal bool IsUnansweredAfter(XMLQuestionsListViewModel p) { return p.question_id > boundary && !p.question_answered; }
            internal bool IsMarkedAfter(XMLQuestionsListViewModel p) { return p.question_id > boundary && p.question_marked == true; }
            internal bool IsNotedAfter(XMLQuestionsListViewModel p) { return p.question_id > boundary && p.question_noted == true; }
            internal bool IsIncorrectAfter(XMLQuestionsListViewModel p) { return p.question_id > boundary && !p.question_user_answer_correct; }
            internal bool IsCorrectAfter(XMLQuestionsListViewModel p) { return p.question_id > boundary && p.question_user_answer_correct; }
        }

        private sealed class AnsweredQuestionState : IncompleteQuestionState
        {
            internal bool IsUnansweredFollowing(XMLQuestionsListViewModel p) { return IsUnansweredAfter(p); }
            internal bool IsMarkedFollowing(XMLQuestionsListViewModel p) { return IsMarkedAfter(p); }
            internal bool IsNotedFollowing(XMLQuestionsListViewModel p) { return IsNotedAfter(p); }
            internal bool IsIncorrectFollowing(XMLQuestionsListViewModel p) { return IsIncorrectAfter(p); }
            internal bool IsCorrectFollowing(XMLQuestionsListViewModel p) { return IsCorrectAfter(p); }
        }

        private sealed class PlainQuestionState : IncompleteQuestionState
        {
            internal bool IsUnansweredRemaining(XMLQuestionsListViewModel p) { return IsUnansweredAfter(p); }
            internal bool IsMarkedRemaining(XMLQuestionsListViewModel p) { return IsMarkedAfter(p); }
            internal bool IsNotedRemaining(XMLQuestionsListViewModel p) { return IsNotedAfter(p); }
            internal bool IsIncorrectRemaining(XMLQuestionsListViewModel p) { return IsIncorrectAfter(p); }
            internal bool IsCorrectRemaining(XMLQuestionsListViewModel p) { return IsCorrectAfter(p); }
        }

        /// <summary>
        /// An answer change from the page: writes the row's Answer column text and redraws the list.
        /// </summary>
        private sealed class AnswerChangeContext
        {
            public ExamWindow window;
            public int itemIndex;
            public string answerText;

            internal void ApplyAnswer()
            {
                window.QuestionList[itemIndex].answer = answerText;
                window.KeepRowInFilter(itemIndex);
                window.questionsfastObjectListView1.Items.Refresh();
            }
        }
    }
}
