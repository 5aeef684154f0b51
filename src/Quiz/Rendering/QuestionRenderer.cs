/*
 * Builds the HTML and inline jQuery that show one quiz question, its answer controls and its
 * explanation, choosing the markup by a numeric question type (1 to 6). WrapQuestionHtml emits
 * hidden inputs q_id, q_type and q_selected_index, and the client scripts read those back when
 * they report an answer. BuildAnswerOptions renders radio buttons, checkboxes, an image with drop
 * areas, clickable hotspots or a text field. It restores earlier choices from the answer rows or
 * from AnswerXml JSON. The script builders wire those controls so each change is sent as JSON
 * through dotNetMessage.get_message. BuildExplanationHtml produces the #explaination block that
 * GetMessageScript's ShowDotNetMessage reveals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using CaldaBex;

namespace Quiz.Rendering;

/// <summary>
/// Holds no per-question state beyond the datalayer instance, so one renderer can serve many
/// questions; every method builds its result from its arguments alone.
/// </summary>
internal class QuestionRenderer
{
    /// <summary>
    /// Created once in the constructor; its getAlphabet supplies the per-position label used both
    /// for option ids and for the answer line in the explanation.
    /// </summary>
    private readonly DatalayerClass datalayer;

    /// <summary>
    /// Defines ShowDotNetMessage, which uses jQuery to show the element with id explaination; that
    /// id is the one BuildExplanationHtml gives its wrapper div, so the page must contain that
    /// block for the call to have an effect.
    /// </summary>
    public string GetMessageScript()
    {
        return "<script>function ShowDotNetMessage(){$(\"#explaination\").show();}</script>";
    }

    /// <summary>
    /// Returns the question content inside a div whose id is QuestionId, preceded by three hidden
    /// inputs; returns null when the content is null or the type is outside 1 to 6. The parameter i
    /// ends up as q_selected_index, which every answer script sends back as q_index.
    /// </summary>
    public string WrapQuestionHtml(string? QuestionContent, int? QuestionType, string QuestionId, string QuestionXml, int i,
        SessionExamViewModel SG)
    {
        // A null QuestionContent skips the switch entirely and falls through to the final return
        // null.
        if (QuestionContent != null)
        {
            switch (QuestionType)
            {
                // Types 1, 2, 5 and 6 use the content unchanged; only the image-map types 3 and 4
                // rewrite it first.
                case 1:
                {
                    // The ids q_id, q_type and q_selected_index are fixed, so only one wrapped
                    // question per page can be read correctly by the scripts, which select them
                    // with $('#q_id') and similar.
                    var question_source =
                        "<input type=\"hidden\" id=\"q_id\" value=\"" + QuestionId +
                        "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + QuestionType +
                        "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + i + "\" />";
                    var start_tag = "<div id=\"" + QuestionId + "\">";
                    const string end_tag = "</div>";

                    return question_source + start_tag + QuestionContent + end_tag;
                }
                case 2:
                {
                    var question_source =
                        "<input type=\"hidden\" id=\"q_id\" value=\"" + QuestionId +
                        "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + QuestionType +
                        "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + i + "\" />";
                    var start_tag = "<div id=\"" + QuestionId + "\">";
                    const string end_tag = "</div>";

                    return question_source + start_tag + QuestionContent + end_tag;
                }
                // Type 3 takes the image from the question XML, whose root element must be named
                // map and carry an img attribute.
                case 3:
                {
                    // Stays null if LoadXml throws, if the root is not map, or if the img
                    // attribute is absent (img.Value then throws and is caught), and in all those
                    // cases the content is left as given.
                    string? img_content = null;
                    try
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml(QuestionXml);

                        // The XPath is absolute, so the map element has to be the document root; a
                        // map nested deeper is not found and root is null.
                        var root = doc.DocumentElement.SelectSingleNode("/map");
                        if (root != null)
                        {
                            var img = root.Attributes["img"];

                            // Builds the exact attribute text src="..." as it should appear in the
                            // content, so the Replace below matches only when the content quotes
                            // the same value with double quotes.
                            img_content = "src=\"" + img.Value + "\"";
                        }
                    }
                    catch (Exception ex)
                    {
                        var error = ex.Message;
                    }

                    // Swapping the src attribute for class="hide" leaves the img tag in the
                    // content without a source; BuildAnswerOptions emits the same image itself
                    // inside #main_img with the overlaid areas.
                    if (img_content != null)
                        QuestionContent = QuestionContent.Replace(img_content, "class=\"hide\"");
                    var question_source =
                        "<input type=\"hidden\" id=\"q_id\" value=\"" + QuestionId +
                        "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + QuestionType +
                        "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + i + "\" />";
                    var start_tag = "<div id=\"" + QuestionId + "\">";
                    const string end_tag = "</div>";

                    return question_source + start_tag + QuestionContent + end_tag;
                }
                // Type 4 repeats the type 3 steps: the map image in the content is neutralised
                // because the hotspot layout renders it.
                case 4:
                {
                    string? img_content = null;
                    try
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml(QuestionXml);

                        var root = doc.DocumentElement.SelectSingleNode("/map");
                        if (root != null)
                        {
                            var img = root.Attributes["img"];

                            img_content = "src=\"" + img.Value + "\"";
                        }
                    }
                    catch (Exception ex)
                    {
                        var error = ex.Message;
                    }

                    if (img_content != null)
                        QuestionContent = QuestionContent.Replace(img_content, "class=\"hide\"");
                    var question_source =
                        "<input type=\"hidden\" id=\"q_id\" value=\"" + QuestionId +
                        "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + QuestionType +
                        "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + i + "\" />";
                    var start_tag = "<div id=\"" + QuestionId + "\">";
                    const string end_tag = "</div>";

                    return question_source + start_tag + QuestionContent + end_tag;
                }
                // Types 5 and 6 need no rewriting; their answer markup, if any, comes from
                // BuildAnswerOptions.
                case 5:
                {
                    var question_source =
                        "<input type=\"hidden\" id=\"q_id\" value=\"" + QuestionId +
                        "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + QuestionType +
                        "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + i + "\" />";
                    var start_tag = "<div id=\"" + QuestionId + "\">";
                    const string end_tag = "</div>";

                    return question_source + start_tag + QuestionContent + end_tag;
                }
                case 6:
                {
                    var question_source =
                        "<input type=\"hidden\" id=\"q_id\" value=\"" + QuestionId +
                        "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + QuestionType +
                        "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + i + "\" />";
                    var start_tag = "<div id=\"" + QuestionId + "\">";
                    const string end_tag = "</div>";

                    return question_source + start_tag + QuestionContent + end_tag;
                }
                // Any other type, including a null QuestionType, yields null rather than an empty
                // wrapper.
                default:
                    return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a div with class show and id explaination holding an Answer line and, when the text
    /// is non-empty, an Explanation section; returns null when ExplainationContent is null. The
    /// answer line is taken from the answer rows, in a form that depends on the type.
    /// </summary>
    public string BuildExplanationHtml(string? ExplainationContent, int? QuestionType, string ques_id,
        List<AnswersList> answersListViewModels, SessionExamViewModel SG)
    {
        // Only a null content returns null; an empty string still produces the block with the
        // Answer line and no Explanation heading.
        if (ExplainationContent != null)
        {
            string? correct_answer = null;
            string? explaination_source = null;
            var end_tag = "</div>";

            // In the replacement lambda only the third alternative has capture group 1, so a bare
            // http, https or ftp address in text becomes an anchor whose href and text are that
            // address. Existing anchors and tags match the first two alternatives and are put back
            // as matched.
            try
            {
                // Links already in the text and addresses inside tags are passed over.
                ExplainationContent = Regex.Replace(ExplainationContent,
                    "(?i:<a\\b[\\s\\S]*?</a>)|<[^<>]*>|((http|ftp|https):\\/\\/[\\w\\-_]+(\\.[\\w\\-_]+)+([\\w\\-\\.,@?^=%&amp;:/~\\+#]*[\\w\\-\\@?^=%&amp;/~\\+#])?)",
                    m => m.Groups[1].Success ? "<a href='" + m.Value + "'>" + m.Value + "</a>" : m.Value);
            }
            catch (Exception ex)
            {
            }

            // Case 6 assigns this same string again, so every type ends up with the same wrapper.
            var start_tag = "<div class=\"show\" id=\"explaination\">";
            
            switch (QuestionType)
            {
                // Types 3 and 4 expect exactly one answer row holding the stored answer content.
                // SingleOrDefault throws on two or more rows, and with no rows the ToString call
                // on the null result throws; neither call is inside a try.
                case 3:
                case 4:
                    correct_answer = answersListViewModels.Select(p => p.qAnswerContent).SingleOrDefault()
                        .ToString();
                    // Types 3 and 4 put the answer in its own paragraph rather than in bold beside
                    // the label, so HTML stored in qAnswerContent is not wrapped in the b element.
                    explaination_source = explaination_source + "<p><b>Answer:</b></p><p>" + correct_answer + "</p>";
                    if (ExplainationContent != null && ExplainationContent != "")
                    {
                        explaination_source = explaination_source + "<p><b>Explanation:</b></p>" +
                                              ExplainationContent;
                    }

                    break;
                // Type 5 shows the single stored answer inline in bold; the same one-row
                // requirement as types 3 and 4 applies here.
                case 5:
                    correct_answer = answersListViewModels.Select(p => p.qAnswerContent).SingleOrDefault()
                        .ToString();
                    explaination_source = explaination_source + "<p><b>Answer: " + correct_answer + "</b></p>";
                    if (ExplainationContent != null && ExplainationContent != "")
                    {
                        explaination_source = explaination_source + "<p><b>Explanation:</b></p>" +
                                              ExplainationContent;
                    }

                    break;
                case 6:
                    start_tag = "<div class=\"show\" id=\"explaination\">";
                    // Without ToString, an empty answer list gives a null correct_answer, which
                    // concatenates as an empty string and prints "Answer: " with nothing after it;
                    // more than one row still throws.
                    correct_answer = answersListViewModels.Select(p => p.qAnswerContent).SingleOrDefault();
                    explaination_source = explaination_source + "<p><b>Answer: " + correct_answer + "</b></p>";
                    if (ExplainationContent != null && ExplainationContent != "")
                    {
                        explaination_source = explaination_source + "<p><b>Explanation:</b></p>" +
                                              ExplainationContent;
                    }

                    break;
                // Every other type, including 1, 2 and a null type, lists the labels of the
                // correct options, so the default branch is the choice-question path.
                default:
                {
                    string? original_right_answer = null;
                    var loop =
                        0;
                    var correct_letters =
                        new List<string>();
                    // Ordering by AnswerId is the same order BuildAnswerOptions uses, so the label
                    // produced for a position here matches the label shown on that option. For
                    // example, rows with AnswerId 10, 11, 12 and 13 where 11 and 13 have qCorrect
                    // 1 give getAlphabet(1) and getAlphabet(3).
                    foreach (var item in answersListViewModels.OrderBy(p => p.AnswerId))
                    {
                        if (item.qCorrect == 1)
                        {
                            string alpha_text = null;
                            // loop counts every row, correct or not, so the label reflects the
                            // option's position in the full ordered list, not its position among
                            // correct answers.
                            alpha_text = datalayer.getAlphabet(loop);
                            correct_letters.Add(alpha_text);
                        }

                        loop += 1;
                    }

                    // Labels are joined with a bare comma; with no correct rows the result is an
                    // empty string and the line reads "Answer: ".
                    original_right_answer = string.Join(",", correct_letters);

                    explaination_source = explaination_source + "<p><b>Answer: " + original_right_answer + "</b></p>";
                    if (ExplainationContent != null && ExplainationContent != "")
                    {
                        explaination_source = explaination_source + "<p><b>Explanation:</b></p>" +
                                              ExplainationContent;
                    }

                    break;
                }
            }

            // explaination_source starts as null, and C# string concatenation treats that as
            // empty, so the first append needs no initialisation.
            return start_tag + explaination_source + end_tag;
        }

        return null;
    }

    /// <summary>
    /// Returns the answer area for one question, or null when the answer list is null or the type
    /// has no case here (6 and any other value). Types 1 and 2 also append their own script. Types
    /// 3 to 5 return markup only, so DragDropScript, HotspotScript or TextInputScript must be added
    /// separately.
    /// </summary>
    public string BuildAnswerOptions(int? QuestionType, string QuestionId, List<AnswersList> answersListViewModels,
        string QuestionXml, string? AnswerXml, SessionExamViewModel SG)
    {
        // The null check covers all types, so even types 3 and 4, which read the question XML and
        // AnswerXml rather than the list, return null when the list is null.
        if (answersListViewModels != null)
        {
            string? script_source = null;
            switch (QuestionType)
            {
                case 1:
                {
                    script_source = null;
                    // session_type 1 or 2 gets the interactive script; any other value gets the
                    // read-only review script that marks options and disables the inputs.
                    if (SG.session_type == 1 || SG.session_type == 2)
                    {
                        // On each change the script rebuilds the answers array from every radio,
                        // sets a_is_correct from whether the input valued correct is checked, and
                        // posts q_id, q_index, q_type and answers as JSON to
                        // dotNetMessage.get_message.
                        script_source =
                            @"<script>$(document).ready(function(){var a=new Object,t=!1,n=[],e=$(""#q_id"").val(),r=$(""#q_type"").val(),m=$(""#q_selected_index"").val();$('input[name=""radio[]""]').change(function(){n=[];$('input[name=""radio[]""]').each(function(){var a=$(this).attr(""data-answerid""),e=$(this).val(),r=$(this).is("":checked"");""correct""==e&&(t=1==r),n.push({answer_id:a,answer_correct:e,answer_by_user:r})}),a.q_id=e,a.q_index=m,a.q_type=r,a.a_is_correct=t,a.answers=n,dotNetMessage.get_message(JSON.stringify(a))})});</script>";
                    }
                    else
                    {
                        // Review mode adds class correct to the label of the option valued correct
                        // and class incorrect to a checked option with an empty value. It finds
                        // each label as lbl- plus the input id, which relies on the id scheme used
                        // in the loop below.
                        script_source =
                            @"<script>$(document).ready(function(){$('input[name=""radio[]""]').each(function(){var input_value=$(this).val();var input_id=$(this).attr('id');if(input_value=='correct'){$('#lbl-'+input_id).addClass('correct');}else if(input_value==""""&&$('#'+input_id).is("":checked"")){$('#lbl-'+input_id).addClass('incorrect')}});$(""input[name = 'radio[]']"").prop(""disabled"",!0)})</script>";
                    }

                    // The wrapper id answer- plus QuestionId lets each question's options be
                    // addressed separately from the q_ inputs, which are shared.
                    var answer_source = "<div class=\"answer-class\" id=\"answer-" + QuestionId + "\">";
                    const string answer_end_tag = "</div>";
                    var loop = 0;
                    foreach (var item in answersListViewModels.OrderBy(p => p.AnswerId))
                    {
                        string? alpha_text = null;
                        alpha_text = datalayer.getAlphabet(loop);
                        // The label id lbl-X and the input id X share the same getAlphabet value,
                        // which is how the review script pairs an input with its label.
                        answer_source = answer_source + "<label id=\"lbl-" + alpha_text + "\" class=\"single-container\">";
                        // Paragraph tags are stripped so the option text sits inline after the
                        // bold label, and CleanLineBreaks then reduces repeated breaks left in the
                        // text.
                        answer_source += CleanLineBreaks("<b>" + alpha_text + ".</b> " + item.qAnswerContent.Replace("<p>", "").Replace("</p>", ""));
                        // Correctness is carried to the client only as the input's value: correct
                        // for qCorrect 1, empty otherwise. Both scripts decide right and wrong by
                        // reading that value.
                        if (item.qCorrect == 1)
                        {
                            if (item.selectedCorrect == true)
                            {
                                answer_source = answer_source + "<input data-answerid=\"" + item.aAnswerId +
                                                "\" id=\"" + alpha_text +
                                                "\" type=\"radio\" name=\"radio[]\" value=\"correct\" checked />";
                            }
                            else
                            {
                                answer_source = answer_source + "<input data-answerid=\"" + item.aAnswerId +
                                                "\" id=\"" + alpha_text +
                                                "\" type=\"radio\" name=\"radio[]\" value=\"correct\" />";
                            }
                        }
                        else
                        {
                            if (item.selectedCorrect == true)
                            {
                                answer_source = answer_source + "<input data-answerid=\"" + item.aAnswerId +
                                                "\" id=\"" + alpha_text +
                                                "\" type=\"radio\" name=\"radio[]\" value=\"\" checked />";
                            }
                            else
                            {
                                answer_source = answer_source + "<input data-answerid=\"" + item.aAnswerId +
                                                "\" id=\"" + alpha_text +
                                                "\" type=\"radio\" name=\"radio[]\" value=\"\" />";
                            }
                        }

                        // The empty span after the input is the element the label class is styled
                        // around; it carries no data.
                        answer_source += "<span class=\"checkmark\"></span>";
                        answer_source += "</label>";
                        loop += 1;
                    }

                    return answer_source + answer_end_tag + script_source;
                }
                // Type 2 uses the same option layout as type 1, with checkboxes named checkbox[]
                // and the multiple-container label class.
                case 2:
                {
                    script_source = null;
                    if (SG.session_type == 1 || SG.session_type == 2)
                    {
                        // The interactive script collects the data-answerid of every option valued
                        // correct once at load. On each change it compares those ids with the
                        // checked ids using arraysEqual, which sorts copies of both arrays, so the
                        // answer counts as correct only when exactly the correct set is checked.
                        script_source =
                            @"<script>function arraysEqual(r,a){if(!Array.isArray(r)||!Array.isArray(a)||r.length!==a.length)return!1;for(var t=r.concat().sort(),e=a.concat().sort(),n=0;n<t.length;n++)if(t[n]!==e[n])return!1;return!0}$(document).ready(function(){var r=new Object,a=!1,n=[],t=[];$('input[name=""checkbox[]""]').each(function(){var r=$(this).val(),a=$(this).attr(""data-answerid"");""correct""==r&&t.push(a)});var c=$(""#q_id"").val(),i=$(""#q_type"").val(),m=$(""#q_selected_index"").val();$('input[name=""checkbox[]""]').change(function(){var e=[];n=[];$('input[name=""checkbox[]""]').each(function(){var r=$(this).attr(""data-answerid""),a=$(this).val(),t=$(this).is("":checked"");1==t&&e.push(r),n.push({answer_id:r,answer_correct:a,answer_by_user:t})}),a=arraysEqual(t,e),r.q_id=c,r.q_index=m,r.q_type=i,r.a_is_correct=a,r.answers=n,dotNetMessage.get_message(JSON.stringify(r))})});</script>";
                    }
                    else
                    {
                        // Same review behaviour as type 1, applied to the checkbox inputs.
                        script_source =
                            @"<script>$(document).ready(function(){$('input[name=""checkbox[]""]').each(function(){var input_value=$(this).val();var input_id=$(this).attr('id');if(input_value=='correct'){$('#lbl-'+input_id).addClass('correct');}else if(input_value==""""&&$('#'+input_id).is("":checked"")){$('#lbl-'+input_id).addClass('incorrect')}});$(""input[name = 'checkbox[]']"").prop(""disabled"",!0)})</script>";
                    }

                    var answer_source = "<div class=\"answer-class\" id=\"answer-" + QuestionId + "\">";
                    const string answer_end_tag = "</div>";
                    var loop = 0;
                    foreach (var item in answersListViewModels.OrderBy(p => p.AnswerId))
                    {
                        string? alpha_text = null;
                        alpha_text = datalayer.getAlphabet(loop);
                        answer_source = answer_source + "<label id=\"lbl-" + alpha_text + "\" class=\"multiple-container\">";
                        answer_source += CleanLineBreaks("<b>" + alpha_text + ".</b> " + item.qAnswerContent.Replace("<p>", "").Replace("</p>", ""));
                        if (item.qCorrect == 1)
                        {
                            if (item.selectedCorrect == true)
                            {
                                answer_source = answer_source + "<input data-answerid=\"" + item.aAnswerId +
                                                "\" id=\"" + alpha_text +
                                                "\" type=\"checkbox\" name=\"checkbox[]\" value=\"correct\" checked />";
                            }
                            else
                            {
                                answer_source = answer_source + "<input data-answerid=\"" + item.aAnswerId +
                                                "\" id=\"" + alpha_text +
                                                "\" type=\"checkbox\" name=\"checkbox[]\" value=\"correct\" />";
                            }
                        }
                        else
                        {
                            if (item.selectedCorrect == true)
                            {
                                answer_source = answer_source + "<input data-answerid=\"" + item.aAnswerId +
                                                "\" id=\"" + alpha_text +
                                                "\" type=\"checkbox\" name=\"checkbox[]\" value=\"\" checked />";
                            }
                            else
                            {
                                answer_source = answer_source + "<input data-answerid=\"" + item.aAnswerId +
                                                "\" id=\"" + alpha_text +
                                                "\" type=\"checkbox\" name=\"checkbox[]\" value=\"\" />";
                            }
                        }

                        answer_source += "<span class=\"checkmark\"></span>";
                        answer_source += "</label>";
                        loop += 1;
                    }

                    return answer_source + answer_end_tag + script_source;
                }
                // Type 3 lays out a drag-and-drop question over the map image: each area element m
                // becomes an absolutely positioned div, and saved placements from AnswerXml are
                // filled in before the HTML is joined.
                case 3:
                {
                    var dragdrop_models = new List<dragdropmodel>();
                    var answer_source = "<div class=\"answer-class\" id=\"answer-" + QuestionId + "\">";
                    const string answer_end_tag = "</div>";
                    // The areas are positioned in pixels relative to this main_img container,
                    // which also holds the image.
                    var hotspot_disable_source = "<div id=\"main_img\">";
                    string? hotspot_source = null;
                    const string end_tag = "</div>";
                    string? img_file = null;
                    string? img_source = null;

                    try
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml(QuestionXml);

                        // As in WrapQuestionHtml, the root must be map; without it no image and no
                        // areas are produced, and the method still returns the empty wrapper divs.
                        var root = doc.DocumentElement.SelectSingleNode("/map");
                        if (root != null)
                        {
                            var img = root.Attributes["img"];

                            img_source = "<img id=\"image\" src=\"" + img.Value + "\" />";
                            // Only JPEG and PNG data-URI prefixes are removed, leaving the raw
                            // base64 that CropBase64Image can decode; any other prefix stays and
                            // makes the crop fail and return null.
                            img_file = img.Value.Replace("data:image/jpeg;base64,", "")
                                .Replace("data:image/png;base64,", "");

                            // Each m element must carry x1, y1, x2, y2, id and t; a missing
                            // attribute or a non-numeric coordinate throws, and the catch then
                            // ends processing of the remaining areas while keeping those already
                            // added.
                            var matchingModels = doc.DocumentElement.SelectNodes("/map/m");
                            if (matchingModels.Count > 0)
                            {
                                foreach (XmlNode node in matchingModels)
                                {
                                    var obj = new dragdropmodel();
                                    var x1 = node.Attributes["x1"];
                                    var y1 = node.Attributes["y1"];
                                    var x2 = node.Attributes["x2"];
                                    var y2 = node.Attributes["y2"];
                                    var id = node.Attributes["id"];
                                    var t = node.Attributes["t"];
                                    var x_old = Convert.ToInt32(x1.Value);
                                    var y_old = Convert.ToInt32(y1.Value);
                                    var x_old_2 = Convert.ToInt32(x2.Value);
                                    var y_old_2 = Convert.ToInt32(y2.Value);
                                    var type_number = Convert.ToInt32(t.Value);
                                    var div_ids = id.Value;
                                    // Width and height are the absolute coordinate differences,
                                    // for example x1 40 and x2 140 give a width of 100. The div is
                                    // still placed at x1 and y1, so the box lines up with the area
                                    // only when the first corner is the top-left one.
                                    var area_width = Math.Abs(x_old - x_old_2);
                                    var area_height = Math.Abs(y_old - y_old_2);
                                    // t equal to 1 marks a draggable piece: its part of the image
                                    // is cropped out and shown as a result- div. Any other t makes
                                    // an empty target- div with a {div_html} placeholder for a
                                    // dropped piece.
                                    if (type_number == 1)
                                    {
                                        string? box_drop_smaller = null;
                                        // The crop uses the area's own coordinates in the full
                                        // image, so the piece shows the exact pixels it covers;
                                        // the PNG result is embedded as a data URI.
                                        box_drop_smaller = CropBase64Image(img_file, x_old, y_old, area_width, area_height);
                                        obj.div = "<div id=\"result-" + div_ids + "\" style=\"position:absolute; top:" +
                                                  y_old + "px; left:" + x_old + "px; width:" + area_width + "px; height:" +
                                                  area_height + "px \"><img src=\"data:image/png;base64," + box_drop_smaller +
                                                  "\"/></div>";
                                        obj.div_type = 1;
                                        obj.div_id = div_ids;
                                        obj.cropped_base64 = box_drop_smaller;
                                        dragdrop_models.Add(obj);
                                    }
                                    else
                                    {
                                        // The {div_html} placeholder is filled by a saved
                                        // placement below or blanked in the final loop.
                                        obj.div =
                                            "<div id=\"target-" + div_ids + "\" style=\"position:absolute; top:" + y_old +
                                            "px; left:" + x_old + "px; width:" + area_width + "px; height:" + area_height +
                                            "px \">{div_html}</div>";
                                        obj.div_type = 1;
                                        obj.div_id = div_ids;
                                        dragdrop_models.Add(obj);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var error = ex.Message;
                    }

                    // AnswerXml is JSON whose answers array holds strings in the form written by
                    // DragDropScript's drop handler, target box id, underscore, dragged element
                    // id.
                    if (AnswerXml != null)
                    {
                        var answers = Newtonsoft.Json.Linq.JObject.Parse(AnswerXml)["answers"].Children();
                        foreach (var item in answers)
                        {
                            string? val_source = null;
                            string[] ids_array = null;
                            val_source = item.ToString();
                            // Splitting on the underscore and removing the prefixes turns
                            // target-2_result-7 into target id 2 and result id 7. Area ids that
                            // themselves contain an underscore would split into more parts, and
                            // only the first two are used.
                            ids_array = val_source.Split('_');
                            var target_id = ids_array[0].Replace("target-", "");
                            var result_id = ids_array[1].Replace("result-", "");

                            // Each id must match exactly one area: no match leaves the object null
                            // and the member access below throws, and duplicate ids make
                            // SingleOrDefault throw; this block is not inside a try.
                            var targte_obj = dragdrop_models.Where(p => p.div_id == target_id).SingleOrDefault();
                            var result_obj = dragdrop_models.Where(p => p.div_id == result_id).SingleOrDefault();
                            string? hotspot_img_source = null;
                            // The target shows a copy of the piece's cropped image; the piece's
                            // own result- div stays in place as well.
                            hotspot_img_source = result_obj.cropped_base64;
                            string? inside_div = null;
                            inside_div = "<div class=\"draggable-rel\" id=\"" + WebUtility.HtmlEncode(val_source) +
                                         "\"><img src=\"data:image/png;base64," + hotspot_img_source +
                                         "\"></div>";
                            // After the first placement the placeholder is gone, so a target keeps
                            // only the first saved piece even if answers names it twice.
                            targte_obj.div = targte_obj.div.Replace("{div_html}", inside_div);
                        }
                    }

                    // Every remaining {div_html} is cleared so targets without a saved piece
                    // render empty, and the divs are written in XML order.
                    foreach (var item in dragdrop_models)
                    {
                        hotspot_source = hotspot_source + item.div.Replace("{div_html}", "") + "\r\n";
                    }

                    // The img element comes before the area divs inside main_img, so the
                    // absolutely positioned areas sit over the image.
                    return answer_source + hotspot_disable_source + img_source + hotspot_source +
                           end_tag + answer_end_tag;
                }
                // Type 4 renders the map image with clickable hotspot areas; only areas with t
                // equal to 1 become hotspots, and all other area elements are skipped.
                case 4:
                {
                    var dragdrop_models = new List<dragdropmodel>();
                    var answer_source = "<div class=\"answer-class\" id=\"answer-" + QuestionId + "\">";
                    const string answer_end_tag = "</div>";
                    var hotspot_disable_source = "<div id=\"main_img\">";
                    string? hotspot_source = null;
                    var end_tag = "</div>";
                    string? img_source = null;

                    try
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml(QuestionXml);

                        var root = doc.DocumentElement.SelectSingleNode("/map");
                        if (root != null)
                        {
                            var img = root.Attributes["img"];

                            img_source = "<img id=\"image\" src=\"" + img.Value + "\" />";

                            var matchingModels = doc.DocumentElement.SelectNodes("/map/m");
                            if (matchingModels.Count > 0)
                            {
                                foreach (XmlNode node in matchingModels)
                                {
                                    var obj = new dragdropmodel();
                                    var x1 = node.Attributes["x1"];
                                    var y1 = node.Attributes["y1"];
                                    var x2 = node.Attributes["x2"];
                                    var y2 = node.Attributes["y2"];
                                    var id = node.Attributes["id"];
                                    var t = node.Attributes["t"];
                                    var x_old = Convert.ToInt32(x1.Value);
                                    var y_old = Convert.ToInt32(y1.Value);
                                    var x_old_2 = Convert.ToInt32(x2.Value);
                                    var y_old_2 = Convert.ToInt32(y2.Value);
                                    var type_number = Convert.ToInt32(t.Value);
                                    var div_ids = id.Value;
                                    var area_width = Math.Abs(x_old - x_old_2);
                                    var area_height = Math.Abs(y_old - y_old_2);
                                    if (type_number == 1)
                                    {
                                        // onclick calls option_click, which HotspotScript defines,
                                        // and the class holds a {selected_div} placeholder so
                                        // saved selections can add a second class before
                                        // rendering.
                                        obj.div = "<div id=\"" + div_ids + "\" onclick=\"option_click('" + div_ids +
                                                  "')\" style=\"position:absolute; top:" + y_old + "px; left:" +
                                                  x_old + "px; width:" + area_width + "px; height:" + area_height +
                                                  "px \" class=\"hotspot-div{selected_div}\"></div>";
                                        obj.div_type = 1;
                                        obj.div_id = div_ids;
                                        dragdrop_models.Add(obj);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var error = ex.Message;
                    }

                    // Here answers is a list of hotspot ids. Each one gets hotspot-div-selected,
                    // producing the exact class string hotspot-div hotspot-div-selected that
                    // option_click tests when deciding to deselect.
                    if (AnswerXml != null)
                    {
                        var answers = Newtonsoft.Json.Linq.JObject.Parse(AnswerXml)["answers"].Children();
                        foreach (var item in answers)
                        {
                            var hotspot_id = item.ToString();
                            // As in type 3, an id not among the hotspots leaves obj null and the
                            // next line throws; a repeated id is harmless because the placeholder
                            // is already replaced.
                            var obj = dragdrop_models.Where(p => p.div_id == hotspot_id).SingleOrDefault();
                            obj.div = obj.div.Replace("{selected_div}", " hotspot-div-selected");
                        }
                    }

                    // Clearing the leftover placeholder leaves plain hotspot-div on unselected
                    // areas.
                    foreach (var item in dragdrop_models)
                    {
                        hotspot_source = hotspot_source + item.div.Replace("{selected_div}", "") + "\r\n";
                    }

                    return answer_source + hotspot_disable_source + img_source + hotspot_source + end_tag +
                           answer_end_tag;
                }
                // Type 5 renders a read-only text field showing any saved answer, plus a hidden
                // field with the expected answer that TextInputScript compares against.
                case 5:
                {
                    var answer_source = "<div class=\"answer-class\" id=\"answer-" + QuestionId + "\">";
                    const string answer_end_tag = "</div>";
                    // The stored answer is trimmed here, and the script trims both values again,
                    // so surrounding spaces never decide correctness; more than one row throws,
                    // and an empty list fails on Trim of null.
                    var correct_answer = answersListViewModels.Select(p => p.qAnswerContent).SingleOrDefault()
                        .Trim();

                    string? answerObj_source = null;
                    // The answers token is converted to text whatever its JSON type; a missing
                    // answers key makes the indexer return null, and ToString on it throws.
                    if (AnswerXml != null)
                        answerObj_source = Newtonsoft.Json.Linq.JObject.Parse(AnswerXml)["answers"].ToString();

                    string? input_source = null;
                    // Both values are HTML-encoded, so quotes or angle brackets in an answer
                    // cannot end the value attribute early.
                    if (answerObj_source != null)
                    {
                        input_source = "<form> <label for=\"input_name\">Answer Area:</label> <input type=\"text\" id=\"answer-input\" name=\"input_name\" value=\"" +
                                       WebUtility.HtmlEncode(answerObj_source) +
                                       "\" readonly /></form> <input type=\"hidden\" id=\"correct-answer-input\" value=\"" +
                                       WebUtility.HtmlEncode(correct_answer) + "\" />";
                    }
                    else
                    {
                        input_source = "<form> <label for=\"input_name\">Answer Area:</label> <input type=\"text\" id=\"answer-input\" name=\"input_name\" value=\"\"" +
                                       " readonly /></form> <input type=\"hidden\" id=\"correct-answer-input\" value=\"" +
                                       WebUtility.HtmlEncode(correct_answer) + "\" />";
                    }

                    return answer_source + input_source + answer_end_tag;
                }
            }
        }

        // Reached for a null list and for any type not handled above, including 6.
        return null;
    }

    /// <summary>
    /// Collapses runs of break tags in either &lt;br /&gt; or &lt;br&gt; form, with or without a
    /// single space between them. For example, four &lt;br /&gt; in a row become one: the first
    /// pass turns three into one, giving two, and the pair pass turns those into one. Each Replace
    /// runs once, so longer runs are not reduced to one in every case.
    /// </summary>
    public string CleanLineBreaks(string str)
    {
        str = str.Replace("<br /><br /><br />", "<br />").Replace("<br /><br />", "<br />").Replace("<br /> <br /> <br />", "<br />").Replace("<br /> <br />", "<br />");
        str = str.Replace("<br><br><br>", "<br>").Replace("<br><br>", "<br>").Replace("<br> <br> <br>", "<br>").Replace("<br> <br>", "<br>");
        return str;
    }
    
    /// <summary>
    /// Decodes a base64 image and returns the region starting at X, Y with the given size, as
    /// base64 PNG text without a data-URI prefix, or null if decoding, loading or drawing throws.
    /// </summary>
    public static string CropBase64Image(string base64String, int X, int Y, int width, int height)
    {
        try
        {
            using (var memoryStream =
                   new MemoryStream(Convert.FromBase64String(base64String)))
            using (var bitmap = new Bitmap(memoryStream))
            {
                // The size is clamped only to the whole bitmap, not to the room left after X and
                // Y. For example, on a 200 by 150 image a 250 by 100 request becomes 200 by 100,
                // and a region running past the edge leaves that part of the output unfilled.
                if (bitmap.Height < height)
                    height = bitmap.Height;

                if (bitmap.Width < width)
                    width = bitmap.Width;

                // 24 bits per pixel with no alpha channel, so transparent pixels in a PNG source
                // do not stay transparent in the crop.
                using var cropped = new Bitmap(width, height,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                cropped.SetResolution(72, 72);
                using (var graphic = Graphics.FromImage(cropped))
                {
                    graphic.SmoothingMode =
                        System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    graphic.InterpolationMode =
                        System.Drawing.Drawing2D.InterpolationMode
                            .HighQualityBicubic;
                    graphic.CompositingQuality =
                        System.Drawing.Drawing2D.CompositingQuality
                            .HighQuality;
                    graphic.PixelOffsetMode =
                        System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                    var destRect = new Rectangle(0, 0, width, height);
                    // Source and destination rectangles have the same size, so the pixels are
                    // copied one to one; the quality settings above matter only for sub-pixel
                    // placement.
                    graphic.DrawImage(bitmap, destRect, X, Y, width,
                        height, GraphicsUnit.Pixel);
                }

                using (MemoryStream ms = new MemoryStream())
                {
                    // Save the image to the MemoryStream
                    cropped.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                    // Convert the stream to a byte array and return it
                    string cropped_answer = Convert.ToBase64String(ms.ToArray());
                    return cropped_answer;
                }
            }
        }
        catch (Exception ex)
        {
            // Callers receive null on failure; type 3 then embeds an image whose data URI has no
            // data.
            return null;
        }
    }

    /// <summary>
    /// Returns jQuery that makes the listed pieces draggable onto the targets and reports the
    /// placements; the caller supplies each array as JavaScript literal text.
    /// answer_arr_declaration must declare answer_arr, which the script pushes to but never
    /// declares itself. targets_ids_string is used directly as a jQuery selector, so it must be
    /// selector text covering every target.
    /// </summary>
    public string DragDropScript(string correct_arr_response, string options_arr_response, string targets_arr_response, string targets_ids_string, string answer_arr_declaration)
    {
        // Drops are accepted only on a target with no child div and recorded as target id,
        // underscore, piece id, the same form BuildAnswerOptions splits for type 3. With
        // correct_arr holding two entries, the first drop reports false because the counts differ;
        // the second reports true only if both entries are in correct_arr. remove_dropped deletes
        // the clone, removes its entry and always reports false.
        var answers_list_script =
            "var myAnswerObject = new Object();" +
            "var options_arr = [];" +
            "var targets_arr = [];" +
            "var correct_arr = [];" +
            "var user_arr = [];" +
            answer_arr_declaration +
            "var answer_is_correct = false;" +
            "var targets_ids_string;" +
            "$(function () {" +
            "var question_id = $('#q_id').val();" +
            "var question_type = $('#q_type').val();" +
            "var question_index = $('#q_selected_index').val();" +
            "myAnswerObject.q_index = question_index;" +
            "myAnswerObject.q_id = question_id;" +
            "myAnswerObject.q_type = question_type;" +
            "correct_arr = " + correct_arr_response + ";" +
            "options_arr = " + options_arr_response + ";" +
            "targets_arr = " + targets_arr_response + ";" +
            "targets_ids_string = \"" + targets_ids_string + "\";" +
            "options_arr.forEach(function(item) {" +
            "$(\"#\" + item).draggable({" +
            "revert: \"invalid\"," +
            "scroll: false," +
            "helper: 'clone'," +
            "start: function(event, ui) {" +
            "$(this).addClass(\"highlight-draggable\");" +
            "targets_arr.forEach(function(item_tar) {" +
            "var target_html_check = $('#' + item_tar).html();" +
            "if (target_html_check.length == 0) {" +
            "$('#' + item_tar).addClass(\"highlight-droppable\");" +
            "}" +
            "});" +
            "}," +
            "stop: function(event, ui) {" +
            "$(this).removeClass(\"highlight-draggable\");" +
            "$(targets_ids_string).removeClass(\"highlight-droppable\");" +
            "}" +
            "});" +
            "});" +
            "$(targets_ids_string).droppable({" +
            "drop: function(event, ui) {" +
            "if ($(this).children('div').length == 0) {" +
            "var id = $(ui.draggable).attr('id');" +
            "var toy = $(ui.draggable).html();" +
            "var box = $(this).attr('id');" +
            "var remove_btn_html = \"onclick='remove_dropped(\\\"\" + box + \"\\\",\\\"\" + id + \"\\\")'\";" +
            "$('#' + box).append(\"<div class='draggable-rel' id='\" + box + \"_\" + id + \"'>\" + toy + \" <div class='clone-remove-btn' \" + remove_btn_html + \"><span class='remove-icon'></span></div></div>\");" +
            "var answer_single = box + '_' + id;" +
            "answer_arr.push(answer_single);" +
            "if (answer_arr.length == correct_arr.length) {" +
            "var wrong_answer_arr = [];" +
            "answer_arr.forEach(function(item) {" +
            "if (jQuery.inArray(item, correct_arr) === -1) {" +
            "wrong_answer_arr.push(item);" +
            "}" +
            "});" +
            "if (wrong_answer_arr.length == 0) {" +
            "answer_is_correct = true;" +
            "myAnswerObject.answers = answer_arr;" +
            "myAnswerObject.a_is_correct = answer_is_correct;" +
            "dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "} else {" +
            "answer_is_correct = false;" +
            "myAnswerObject.answers = answer_arr;" +
            "myAnswerObject.a_is_correct = answer_is_correct;" +
            "dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "}" +
            "} else {" +
            "answer_is_correct = false;" +
            "myAnswerObject.answers = answer_arr;" +
            "myAnswerObject.a_is_correct = answer_is_correct;" +
            "dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "}" +
            "}" +
            "}" +
            "});" +
            "});" +
            "function remove_dropped(box, id) {" +
            "$(\"#\" + box + '_' + id).remove();" +
            "var i = $.inArray(box + '_' + id, answer_arr);" +
            "if (i >= 0) {" +
            "answer_arr.splice(i, 1);" +
            "answer_is_correct = false;" +
            "myAnswerObject.answers = answer_arr;" +
            "myAnswerObject.a_is_correct = answer_is_correct;" +
            "dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "}" +
            "};";

        return answers_list_script;
    }

    /// <summary>
    /// Returns jQuery for hotspot questions: option_click, called from each hotspot div, toggles
    /// selection, keeps answer_arr in step and posts the state after every click.
    /// answer_arr_declaration must declare answer_arr, and correct_answer_hotspot_str must be a
    /// JavaScript array literal.
    /// </summary>
    public string HotspotScript(string correct_answer_hotspot_str, string answer_ids, string answer_arr_declaration)
    {
        // Deselection is chosen only when the class attribute equals hotspot-div
        // hotspot-div-selected exactly. The result is correct when the counts match and every
        // selected id is in correct_arr; for example, with correct_arr holding two ids, picking
        // one reports false and picking both reports true.
        var hotspot_script_source =
            "var myAnswerObject = new Object();" +
            "var answer_is_correct = false;" +
            answer_arr_declaration +
            "var correct_arr = " + correct_answer_hotspot_str + ";" +
            "function option_click(id) {" +
            "var exp_class = $(\"#\" + id).attr(\"class\");" +
            "if (exp_class == \"hotspot-div hotspot-div-selected\") {" +
            "$(\"#\" + id).removeClass(\"hotspot-div-selected\");" +
            "var i = $.inArray(id, answer_arr);" +
            "if (i >= 0) {" +
            "answer_arr.splice(i, 1);" +
            "console.log(answer_arr);" +
            "}" +
            "} else {" +
            "$(\"#\" + id).addClass(\"hotspot-div-selected\");" +
            "answer_arr.push(id);" +
            "console.log(answer_arr);" +
            "}" +
            "var question_id = $('#q_id').val();" +
            "var question_type = $('#q_type').val();" +
            "var question_index = $('#q_selected_index').val();" +
            "myAnswerObject.q_index = question_index;" +
            "myAnswerObject.q_id = question_id;" +
            "myAnswerObject.q_type = question_type;" +
            "if (answer_arr.length == correct_arr.length) {" +
            "var wrong_answer_arr = [];" +
            "answer_arr.forEach(function(item) {" +
            "if (jQuery.inArray(item, correct_arr) === -1) {" +
            "wrong_answer_arr.push(item);" +
            "}" +
            "});" +
            "if (wrong_answer_arr.length == 0) {" +
            "answer_is_correct = true;" +
            "myAnswerObject.answers = answer_arr;" +
            "myAnswerObject.a_is_correct = answer_is_correct;" +
            "dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "} else {" +
            "answer_is_correct = false;" +
            "myAnswerObject.answers = answer_arr;" +
            "myAnswerObject.a_is_correct = answer_is_correct;" +
            "dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "}" +
            "} else {" +
            "answer_is_correct = false;" +
            "myAnswerObject.answers = answer_arr;" +
            "myAnswerObject.a_is_correct = answer_is_correct;" +
            "dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "}" +
            "};";

        return hotspot_script_source;
    }

    /// <summary>
    /// Returns jQuery that, on every key release in answer-input, compares its trimmed value with
    /// the trimmed correct-answer-input value and posts the typed text with the result. The
    /// comparison uses JavaScript ==, so letter case must match.
    /// </summary>
    public string TextInputScript()
    {
        // Both ids come from the type 5 markup in BuildAnswerOptions, so this script works only on
        // a page that includes that markup.
        var script_source =
                "$(\"#answer-input\").keyup(function () {" +
                "var input_str = (document.getElementById('answer-input').value).trim();" +
                "var correct_str = (document.getElementById('correct-answer-input').value).trim();" +
                "var myAnswerObject = new Object();" +
                "var answer_is_correct = false;" +
                "var question_id = $('#q_id').val();" +
                "var question_type = $('#q_type').val();" +
                "var question_index = $('#q_selected_index').val();" +
                "myAnswerObject.q_index = question_index;" +
                "myAnswerObject.q_id = question_id;" +
                "myAnswerObject.q_type = question_type;" +
                "if (input_str == correct_str) {" +
                "answer_is_correct = true;" +
                "myAnswerObject.answers = input_str;" +
                "myAnswerObject.a_is_correct = answer_is_correct;" +
                "dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
                "} else {" +
                "answer_is_correct = false;" +
                "myAnswerObject.answers = input_str;" +
                "myAnswerObject.a_is_correct = answer_is_correct;" +
                "dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
                "}" +
                "});";
        return script_source;
    }

    /// <summary>
    /// Creates the DatalayerClass instance that the option and explanation builders rely on for
    /// labels.
    /// </summary>
    public QuestionRenderer()
    {
        datalayer = new DatalayerClass();
    }
}
