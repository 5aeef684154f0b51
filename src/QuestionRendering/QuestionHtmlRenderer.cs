/*
 * Builds the HTML fragments and inline jQuery scripts that show one exam question, its answer
 * controls and its explanation in a browser page. BuildQuestionHtml writes hidden q_id, q_type and
 * q_selected_index inputs and wraps the question body; the answer scripts from BuildAnswerHtml and
 * the Build...Script helpers read those inputs back by fixed id, so both fragments belong on the
 * same page and a second question there would be read as the first. Interactive scripts post each
 * change as JSON to window.dotNetMessage.get_message, and a saved answer passed back as
 * user_answer_json restores the earlier state. Drag-and-drop and hotspot questions come from an
 * XML map holding a data-URL image, rectangles and correct pairings, and CropImageToBase64 cuts
 * the draggable pieces out of that image.
 */
using DotNetBrowser.Wpf;
using DotNetBrowser;
using Microsoft.EntityFrameworkCore;
using Nancy.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using CaldaBex;
using ImageResources;

namespace QuestionRendering
{
    /// <summary>
    /// Keeps no per-question state; each Build method works from its arguments plus the two helper
    /// fields below.
    /// </summary>
    class QuestionHtmlRenderer
    {
        /// <summary>
        /// Used here only for getAlphabet, which turns an answer's position into its display label
        /// in both BuildExplanationHtml and BuildAnswerHtml.
        /// </summary>
        DatalayerClass data = new DatalayerClass();
        /// <summary>
        /// Supplies the script tag emitted ahead of the drag-and-drop script; nothing else in this
        /// class uses it.
        /// </summary>
        EmbeddedImageProvider imageProvider = new EmbeddedImageProvider();

        /// <summary>
        /// Defines ShowDotNetMessage, which un-hides the element with id explaination. That id must
        /// match the div written by BuildExplanationHtml, which starts hidden in session types 1
        /// and 2.
        /// </summary>
        public string GetShowMessageScript()
        {
            return "<script>function ShowDotNetMessage(){$(\"#explaination\").show();}</script>";
        }

        /// <summary>
        /// Returns null for null content and for a question_type outside 1 to 6, including null,
        /// since comparing a null int? with a number is false. Each supported type prefixes the
        /// same three hidden inputs and wraps the content in a div whose id is question_id. Values
        /// are concatenated into attributes as they are, so question_id must not contain a double
        /// quote.
        /// </summary>
        public string BuildQuestionHtml(string question_content, int? question_type, string question_id, string map_value, int question_index, SessionExamViewModel session_details)
        {
            if (question_content != null)
            {
                // Types 1 and 2 wrap the content unchanged; the choices themselves are produced by
                // BuildAnswerHtml.
                if (question_type == 1)
                {
                    #region single_choice

                    // Every answer script reads these three ids with $('#...'), so renaming one
                    // means changing each script builder too.
                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + question_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + question_type + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + question_index + "\" />";
               
                    string c1 = "<div id=\"" + question_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + question_content + c2;
                    
                    #endregion
                }
                else if (question_type == 2)
                {
                    #region multiple_choice

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + question_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + question_type + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + question_index + "\" />";
                    string c1 = "<div id=\"" + question_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + question_content + c2;

                    #endregion
                }
                else if (question_type == 3)
                {
                    #region drag_and_drop

                    // In session types 1 and 2 the question's own copy of the map image is
                    // suppressed, since BuildAnswerHtml draws the same image again beneath its
                    // drag areas.
                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        // Stays null unless the map parses and its root element is map.
                        string img_start = null;
                        try
                        {
                            XmlDocument xml = new XmlDocument();
                            xml.LoadXml(map_value);
                            // The absolute path "/map" matches only when map is the document's
                            // root element.
                            XmlNode map_div = xml.DocumentElement.SelectSingleNode("/map");
                            if (map_div != null)
                            {
                                XmlAttribute img_val = map_div.Attributes["img"];
                                // The exact attribute text src="<img value>", so the replacement
                                // below matches only where the content uses the same value with
                                // double quotes.
                                img_start = "src=\"" + img_val.Value + "\"";
                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // Swaps the src attribute for class="hide", leaving an img with no
                            // source. With img_start still null, Replace throws and the empty
                            // catch keeps the content as it was; the same happens when the XML
                            // failed to load.
                            question_content = question_content.Replace(img_start, "class=\"hide\"");
                        }
                        catch (Exception)
                        {
                        }
                    }

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + question_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + question_type + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + question_index + "\" />";
                    string c1 = "<div id=\"" + question_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + question_content + c2;
                    
                    #endregion
                }
                else if (question_type == 4)
                {
                    #region hotspot

                    // Same suppression as for drag-and-drop: the hotspot answer area repaints the
                    // map image under its clickable regions.
                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        string img_start = null;
                        try
                        {
                            XmlDocument xml = new XmlDocument();
                            xml.LoadXml(map_value);
                            XmlNode map_div = xml.DocumentElement.SelectSingleNode("/map");
                            if (map_div != null)
                            {
                                XmlAttribute img_val = map_div.Attributes["img"];
                                img_start = "src=\"" + img_val.Value + "\"";
                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            question_content = question_content.Replace(img_start, "class=\"hide\"");
                        }
                        catch (Exception)
                        {
                        }
                    }

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + question_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + question_type + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + question_index + "\" />";
                    string c1 = "<div id=\"" + question_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + question_content + c2;
                    
                    #endregion
                }
                else if (question_type == 5)
                {
                    #region fill_in_the_blank

                    // Fill-in-the-blank and simulation questions need no image handling, so their
                    // content is wrapped unchanged.
                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + question_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + question_type + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + question_index + "\" />";
                    string c1 = "<div id=\"" + question_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + question_content + c2;
                    
                    #endregion
                }
                else if (question_type == 6)
                {
                    #region simulation

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + question_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + question_type + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + question_index + "\" />";
                    string c1 = "<div id=\"" + question_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + question_content + c2;
         
                    #endregion
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when explanation is null; otherwise returns one div with id explaination
        /// that holds the correct answer and, when the explanation is non-empty, the explanation
        /// after it. session_details must be non-null because its session_type chooses the
        /// visibility class.
        /// </summary>
        public string BuildExplanationHtml(string explanation, int? question_type, string contentEqID, List<AnswersList> answers, SessionExamViewModel session_details)
        {
            if (explanation != null)
            {
                string exp_start = null;
                string exp_end = "</div>";
                string exp_value = null;
                string correct_str = null;

                #region find_hyperlink_and_find_https

                // At each position the alternatives are tried left to right: a whole anchor
                // element, then any single tag, then a bare address in group 1. Anchors and tags
                // are consumed by the first two, so only addresses in plain text reach group 1 and
                // get wrapped. A host needs at least one dot, and a trailing period, comma or
                // colon stays outside the link because the last character class excludes them; the
                // &amp; inside the classes is read as the characters &, a, m, p and ;.
                try
                {
                    // Links already in the text and addresses inside tags are passed over.
                    explanation = Regex.Replace(explanation, @"(?i:<a\b[\s\S]*?</a>)|<[^<>]*>|((http|ftp|https):\/\/[\w\-_]+(\.[\w\-_]+)+([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?)", m => m.Groups[1].Success ? "<a href='" + m.Value + "'>" + m.Value + "</a>" : m.Value);
                }
                catch (Exception e)
                {
                }

                #endregion

                #region check_exam_type

                // Session types 1 and 2 render the explanation hidden, to be revealed through
                // ShowDotNetMessage; any other session type shows it at once.
                if (session_details.session_type == 1 || session_details.session_type == 2)
                {
                    exp_start = "<div class=\"hide\" id=\"explaination\">";
                }
                else
                {
                    exp_start = "<div class=\"show\" id=\"explaination\">";
                }

                #endregion

                #region html_format

                // Types 3 and 4 put the stored answer content in its own paragraph under an Answer
                // heading, while types 5 and 6 place it inside the bold heading.
                if (question_type == 3 || question_type == 4)
                {
                    // Expects exactly one answer row for this type; SingleOrDefault throws
                    // InvalidOperationException when there are more.
                    correct_str = answers.Select(p => p.qAnswerContent).SingleOrDefault().ToString();

                    exp_value = exp_value + "<p><b>Answer:</b></p>" + "<p>" + correct_str + "</p>";
                    if (explanation != null && explanation != "")
                    {
                        exp_value = exp_value + "<p><b>Explanation:</b></p>" + explanation;
                    }
                }
                else if (question_type == 5)
                {
                    correct_str = answers.Select(p => p.qAnswerContent).SingleOrDefault().ToString();

                    exp_value = exp_value + "<p><b>Answer: " + correct_str + "</b></p>";
                    if (explanation != null && explanation != "")
                    {
                        exp_value = exp_value + "<p><b>Explanation:</b></p>" + explanation;
                    }
                }
                else if (question_type == 6)
                {
                    // Simulation explanations are shown whatever the session type, overriding the
                    // class chosen above.
                    exp_start = "<div class=\"show\" id=\"explaination\">";

                    // No ToString here: with no answer row the content is null, and concatenation
                    // then leaves the Answer heading empty.
                    correct_str = answers.Select(p => p.qAnswerContent).SingleOrDefault();

                    exp_value = exp_value + "<p><b>Answer: " + correct_str + "</b></p>";
                    if (explanation != null && explanation != "")
                    {
                        exp_value = exp_value + "<p><b>Explanation:</b></p>" + explanation;
                    }
                }
                else
                {
                    // Remaining types, including 1, 2 and a null type, list the labels of the
                    // correct answers. Answers are walked in AnswerId order, the same order
                    // BuildAnswerHtml uses, so position i gets the same getAlphabet label in both
                    // views. Example: four answers with qCorrect 1 at positions 0 and 2 give
                    // getAlphabet(0) + "," + getAlphabet(2).
                    string correct_letters = null;
                    int i = 0;
                    List<string> str_arr = new List<string>();
                    foreach (AnswersList als in answers.OrderBy(p => p.AnswerId))
                    {
                        if (als.qCorrect == 1)
                        {
                            str_arr.Add(data.getAlphabet(i));
                        }
                        // Counts every answer, correct or not, so a label follows the answer's
                        // position and not the number of correct answers before it.
                        i++;
                    }
                    // With no correct answer Join returns an empty string and the heading reads
                    // just "Answer: ".
                    correct_letters = string.Join(",", str_arr);

                    exp_value = exp_value + "<p><b>Answer: " + correct_letters + "</b></p>";
                    if (explanation != null && explanation != "")
                    {
                        exp_value = exp_value + "<p><b>Explanation:</b></p>" + explanation;
                    }
                }

                #endregion

                // exp_value starts null but each branch appends to it, and C# concatenation treats
                // null as empty, so a non-null explanation yields a complete div.
                return exp_start + exp_value + exp_end;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when answers_list is null, for a question_type outside 1 to 6, and for
        /// types 3 to 6 outside session types 1 and 2. Types 1 and 2 build labelled inputs from
        /// answers_list, types 3 and 4 build positioned areas from map_value and restore
        /// user_answer_json, type 5 builds a text box and type 6 emits only a script. Each
        /// interactive script posts an object with q_id, q_index, q_type, a_is_correct and answers.
        /// </summary>
        public string BuildAnswerHtml(int? question_type, string contentEqID, List<AnswersList> answers_list, string map_value, string user_answer_json, SessionExamViewModel session_details)
        {
            if (answers_list != null)
            {
                string answer_result = null;
                
                #region check_exam_type
                
                if (question_type == 1)
                {
                    #region single_choice

                    string answer_script = null;
                    // Interactive script: on any radio change it rebuilds the list of all radios
                    // with their data-answerid, marker value and checked state, and posts it. The
                    // answer counts as right exactly when the radio valued correct is checked;
                    // with more than one such radio, the last in document order decides.
                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        answer_script = "<script>$(document).ready(function() {" +
                                                    "var myAnswerObject = new Object();" +
                                                    "var answer_is_correct = false;" +
                                                    "var answer_values = [];" +
                                                    "var question_id = $('#q_id').val();" +
                                                    "var question_type = $('#q_type').val();" +
                                                    "var question_index = $('#q_selected_index').val();" +
                                                    "$('input[name=\"radio[]\"]').change(function () {" +
                                                    "answer_values = [];" +
                                                    "$('input[name=\"radio[]\"]').each(function () {" +
                                                    "var input_id = $(this).attr(\"data-answerid\");" +
                                                    "var correct_value = $(this).val();" +
                                                    "var answer_checked = $(this).is(':checked');" +
                                                    "if (correct_value == 'correct') {" +
                                                    "answer_is_correct = (answer_checked == true);" +
                                                    "}" +
                                                    "answer_values.push({ answer_id: input_id, answer_correct: correct_value, answer_by_user: answer_checked });" +
                                                    "});" +
                                                    "myAnswerObject.q_id = question_id;" +
                                                    "myAnswerObject.q_index = question_index;" +
                                                    "myAnswerObject.q_type = question_type;" +
                                                    "myAnswerObject.a_is_correct = answer_is_correct;" +
                                                    "myAnswerObject.answers = answer_values;" +
                                                    "window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));});});</script>";
                    }
                    else
                    {
                        // Review script: the label of each correct input gets class correct, the
                        // label of each checked wrong input gets incorrect, then all radios are
                        // disabled. Labels are found through the lbl- prefix on the input id,
                        // matching the ids written in the loop below.
                        answer_script = "<script>$(document).ready(function() {$('input[name=\"radio[]\"]').each(function() {var input_value = $(this).val();" +
                                        "var input_id = $(this).attr('id');if (input_value == 'correct') {" +
                                        "$('#lbl-' + input_id).addClass('correct');}else if (input_value == \"\" && $('#' + input_id).is(\":checked\")) {$('#lbl-' + input_id).addClass('incorrect')}" +
                                        "});$(\"input[name = 'radio[]']\").prop(\"disabled\", true);})</script>";
                    }

                    string d1 = "<div class=\"answer-class\" id=\"answer-" + contentEqID + "\">";
                    string d2 = "</div>";

                    int i = 0;
                    // Ordering by AnswerId fixes the label order, which BuildExplanationHtml
                    // repeats when it names the correct answers.
                    foreach (AnswersList answers in answers_list.OrderBy(p => p.AnswerId))
                    {
                        string alph = null;
                        alph = data.getAlphabet(i);
                        answer_result = answer_result + "<label id=\"lbl-" + alph + "\" class=\"single-container\">";
                        // Paragraph tags are stripped so the content sits inline after the bold
                        // label, and CollapseBreaks shortens runs of line breaks inside it.
                        answer_result = answer_result + CollapseBreaks("<b>" + alph + ".</b> " + answers.qAnswerContent.Replace("<p>", "").Replace("</p>", ""));
                        // The value attribute is the marker both scripts read: "correct" for
                        // qCorrect 1 and empty otherwise, while selectedCorrect == true restores
                        // the checked state.
                        if (answers.qCorrect == 1)
                        {
                            if (answers.selectedCorrect == true)
                            {
                                // data-answerid carries aAnswerId, which is what the posted
                                // answers list reports; the element id is the display label so the
                                // review script can find lbl-<label>.
                                answer_result = answer_result + "<input data-answerid=\"" + answers.aAnswerId + "\" id=\"" + alph + "\" type=\"radio\" name=\"radio[]\" value=\"correct\" checked />";
                            }
                            else
                            {
                                answer_result = answer_result + "<input data-answerid=\"" + answers.aAnswerId + "\" id=\"" + alph + "\" type=\"radio\" name=\"radio[]\" value=\"correct\" />";
                            }
                        }
                        else
                        {
                            if (answers.selectedCorrect == true)
                            {
                                answer_result = answer_result + "<input data-answerid=\"" + answers.aAnswerId + "\" id=\"" + alph + "\" type=\"radio\" name=\"radio[]\" value=\"\" checked />";
                            }
                            else
                            {
                                answer_result = answer_result + "<input data-answerid=\"" + answers.aAnswerId + "\" id=\"" + alph + "\" type=\"radio\" name=\"radio[]\" value=\"\" />";
                            }
                        }
                        answer_result = answer_result + "<span class=\"checkmark\"></span>";
                        answer_result = answer_result + "</label>";

                        i++;
                    }
                    // The script follows the markup and binds inside $(document).ready, so the
                    // inputs exist when it runs.
                    return d1 + answer_result + d2 + answer_script;
                    
                    #endregion
                }
                else if (question_type == 2)
                {
                    #region multiple_choice

                    string answer_script = null;
                    // Interactive script: correct_answers is collected once at ready from inputs
                    // valued correct, and each change collects the checked data-answerid values
                    // and compares them. arraysEqual sorts copies of both arrays, so order does
                    // not matter: correct [7, 9] and checked [9, 7] match, while checked [7, 9, 4]
                    // differs in length and gives false.
                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        answer_script = "<script>function arraysEqual(arr1, arr2) {if (!Array.isArray(arr1) || !Array.isArray(arr2) || arr1.length !== arr2.length) return false;" +
                                       "myArr1 = arr1.concat().sort();myArr2 = arr2.concat().sort(); for (var i = 0; i < myArr1.length; i++) { if (myArr1[i] !== myArr2[i]) return false;}return true;}" +
                                       "$(document).ready(function() {var myAnswerObject = new Object();var answer_is_correct = false;" +
                                       "var answer_values = [];var correct_answers = [];$('input[name=\"checkbox[]\"]').each(function () {var correct_value = $(this).val();var input_id = $(this).attr(\"data-answerid\");if (correct_value == 'correct') {correct_answers.push(input_id);}});" +
                                       "var question_id = $('#q_id').val();var question_type = $('#q_type').val();" +
                                       "var question_index = $('#q_selected_index').val();$('input[name=\"checkbox[]\"]').change(function () {var checked_answers = [];answer_values = [];" +
                                       "$('input[name=\"checkbox[]\"]').each(function () {var input_id = $(this).attr(\"data-answerid\");var correct_value = $(this).val();" +
                                       "var answer_checked = $(this).is(':checked');if (answer_checked == true) {checked_answers.push(input_id);}" +
                                       "answer_values.push({ answer_id: input_id, answer_correct: correct_value, answer_by_user: answer_checked });});" +
                                       "answer_is_correct = arraysEqual(correct_answers,checked_answers);myAnswerObject.q_id = question_id;myAnswerObject.q_index = question_index;" +
                                       "myAnswerObject.q_type = question_type;myAnswerObject.a_is_correct = answer_is_correct;myAnswerObject.answers = answer_values;window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));});});</script>";
                    }
                    else
                    {
                        // Same review marking as for single choice, applied to the checkboxes.
                        answer_script = "<script>$(document).ready(function() {$('input[name=\"checkbox[]\"]').each(function() {var input_value = $(this).val();" +
                                        "var input_id = $(this).attr('id');if (input_value == 'correct') {$('#lbl-' + input_id).addClass('correct');}" +
                                        "else if (input_value == \"\" && $('#' + input_id).is(\":checked\")) {$('#lbl-' + input_id).addClass('incorrect')}});$(\"input[name = 'checkbox[]']\").prop(\"disabled\", true);})</script>";
                    }
                    string d1 = "<div class=\"answer-class\" id=\"answer-" + contentEqID + "\">";
                    string d2 = "</div>";
                    int i = 0;
                    foreach (AnswersList answers in answers_list.OrderBy(p => p.AnswerId))
                    {
                        string alph = null;
                        alph = data.getAlphabet(i);
                        answer_result = answer_result + "<label id=\"lbl-" + alph + "\" class=\"multiple-container\">";
                        answer_result = answer_result + CollapseBreaks("<b>" + alph + ".</b> " + answers.qAnswerContent.Replace("<p>", "").Replace("</p>", ""));
                        if (answers.qCorrect == 1)
                        {
                            if (answers.selectedCorrect == true)
                            {
                                answer_result = answer_result + "<input data-answerid=\"" + answers.aAnswerId + "\" id=\"" + alph + "\" type=\"checkbox\" name=\"checkbox[]\" value=\"correct\" checked />";
                            }
                            else
                            {
                                answer_result = answer_result + "<input data-answerid=\"" + answers.aAnswerId + "\" id=\"" + alph + "\" type=\"checkbox\" name=\"checkbox[]\" value=\"correct\" />";
                            }
                        }
                        else
                        {
                            if (answers.selectedCorrect == true)
                            {
                                answer_result = answer_result + "<input data-answerid=\"" + answers.aAnswerId + "\" id=\"" + alph + "\" type=\"checkbox\" name=\"checkbox[]\" value=\"\" checked />";
                            }
                            else
                            {
                                answer_result = answer_result + "<input data-answerid=\"" + answers.aAnswerId + "\" id=\"" + alph + "\" type=\"checkbox\" name=\"checkbox[]\" value=\"\" />";
                            }
                        }
                        answer_result = answer_result + "<span class=\"checkmark\"></span>";
                        answer_result = answer_result + "</label>";

                        i++;
                    }
                    return d1 + answer_result + d2 + answer_script;
                    #endregion
                }
                else if (question_type == 3)
                {
                    #region drag_and_drop

                    // Rendered only for session types 1 and 2. Everything comes from map_value:
                    // its root map element carries the image as a data URL in img, m children
                    // describe rectangles, and c children pair a piece (start) with the target it
                    // belongs on (stop).
                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        // Holds both pieces and targets and is searched later by div_id alone, so
                        // area ids must be unique across both kinds.
                        var wrappingDivs = new List<dragdropmodel>();
                        // Saved pair strings from user_answer_json, used to seed the script's
                        // answer_arr.
                        var allAnswersString = new List<string>();
                        // Correct pair strings, built in the same format the drop handler
                        // produces.
                        var TragetsDNDIds = new List<string>();
                        // Element ids of the draggable pieces.
                        var DivsOptions = new List<string>();
                        // Element ids of the drop targets.
                        var DivsTargets = new List<string>();
                        // The same target ids as CSS id selectors, later joined into one jQuery
                        // selector.
                        var TargetsIdSharp = new List<string>();

                        string d1 = "<div class=\"answer-class\" id=\"answer-" + contentEqID + "\">";
                        string d2 = "</div>";
                        // The image and all areas go inside main_img; each area is placed with
                        // absolute pixel offsets taken from the map.
                        string img_part_div_part = "<div id=\"main_img\">";
                        string main_div = null;
                        string part_div_end = "</div>";
                        string base64_img = null;
                        string imgg = null;

                        #region drag_and_drop_images

                        try
                        {
                            var xml = new XmlDocument();
                            // LoadXml throws on malformed XML or a null map_value; the catch then
                            // leaves an answer area with no image, no areas and empty script
                            // arrays.
                            xml.LoadXml(map_value);
                            XmlNode map_div = xml.DocumentElement.SelectSingleNode("/map");
                            if (map_div != null)
                            {
                                XmlAttribute img_val = map_div.Attributes["img"];
                                imgg = "<img id=\"image\" src=\"" + img_val.Value + "\" />";
                                // Only JPEG and PNG data URL prefixes are removed; with any other
                                // type the remaining prefix makes Convert.FromBase64String fail,
                                // and CropImageToBase64 returns null for every piece.
                                base64_img = img_val.Value.Replace("data:image/jpeg;base64,", "").Replace("data:image/png;base64,", "");
                                var childnodes_one = xml.DocumentElement.SelectNodes("/map/m");
                                if (childnodes_one.Count > 0)
                                {
                                    foreach (XmlNode n in childnodes_one)
                                    {
                                        // One dragdropmodel per m element: div holds its finished
                                        // markup, and cropped_base64 is kept for pieces so
                                        // restored drops can show the same image.
                                        dragdropmodel dd = new dragdropmodel();
                                        int mx, my, mxx, myy, area_type;
                                        string area_id;
                                        XmlAttribute x1 = n.Attributes["x1"];
                                        XmlAttribute y1 = n.Attributes["y1"];
                                        XmlAttribute x2 = n.Attributes["x2"];
                                        XmlAttribute y2 = n.Attributes["y2"];
                                        XmlAttribute id = n.Attributes["id"];
                                        XmlAttribute t = n.Attributes["t"];

                                        // A missing or non-numeric attribute throws here, and the
                                        // catch then abandons the rest of the map, keeping only
                                        // the areas already added.
                                        mx = Convert.ToInt32(x1.Value);
                                        my = Convert.ToInt32(y1.Value);
                                        mxx = Convert.ToInt32(x2.Value);
                                        myy = Convert.ToInt32(y2.Value);
                                        area_type = Convert.ToInt32(t.Value);
                                        area_id = id.Value;

                                        int actual_width, actual_height;
                                        // Size is the absolute difference, but placement and
                                        // cropping start at x1, y1, so those must be the top-left
                                        // corner. Example: x1 10, y1 20, x2 110, y2 70 gives a 100
                                        // by 50 box at left 10, top 20, cropped from that same
                                        // spot.
                                        actual_width = Math.Abs(mx - mxx);
                                        actual_height = Math.Abs(my - myy);

                                        // t of 1 makes a draggable piece; any other value makes a
                                        // drop target.
                                        if (area_type == 1)       //div == result
                                        {
                                            string get_crop_image = null;
                                            // The piece shows the part of the main image under its
                                            // rectangle as a PNG data URL; when cropping fails the
                                            // src ends with an empty payload.
                                            get_crop_image = CropImageToBase64(base64_img, mx, my, actual_width, actual_height);
                                            dd.div = "<div id=\"result-" + area_id + "\" style=\"position:absolute; top:" + my.ToString() + "px; left:" + mx.ToString() + "px; width:" + actual_width.ToString() + "px; height:" + actual_height.ToString() + "px \"><img src=\"data:image/png;base64," + get_crop_image + "\"/></div>";
                                            dd.div_type = 1;
                                            dd.div_id = area_id;
                                            dd.cropped_base64 = get_crop_image;
                                            wrappingDivs.Add(dd);
                                            DivsOptions.Add("result-" + area_id);
                                        }
                                        else
                                        {
                                            // {div_html} marks where a restored piece goes; it is
                                            // filled from the saved answers or removed before
                                            // output.
                                            dd.div = "<div id=\"target-" + area_id + "\" style=\"position:absolute; top:" + my.ToString() + "px; left:" + mx.ToString() + "px; width:" + actual_width.ToString() + "px; height:" + actual_height.ToString() + "px \">{div_html}</div>";
                                            dd.div_type = 1;
                                            dd.div_id = area_id;
                                            wrappingDivs.Add(dd);
                                            DivsTargets.Add("target-" + area_id);
                                            TargetsIdSharp.Add("#target-" + area_id);
                                        }
                                    }
                                }

                                var childnodes = xml.DocumentElement.SelectNodes("/map/c");
                                if (childnodes.Count > 0)
                                {
                                    foreach (XmlNode n in childnodes)
                                    {
                                        XmlAttribute x1 = n.Attributes["start"];
                                        XmlAttribute x2 = n.Attributes["stop"];
                                        // Builds "target-<stop>_result-<start>", the same string
                                        // the drop handler forms from target id, underscore and
                                        // piece id, so correct_arr can be matched by plain
                                        // equality. Example: start 5, stop 3 gives
                                        // "target-3_result-5".
                                        TragetsDNDIds.Add("target-" + x2.Value + "_result-" + x1.Value);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        #endregion

                        #region drag_and_drop_answer_area

                        // Restores saved drops: answers must be an array of those pair strings.
                        // This parsing sits outside any try, so a parse error leaves the method as
                        // an exception.
                        if (user_answer_json != null)
                        {
                            var childnodes = JObject.Parse(user_answer_json)["answers"].Children();
                            foreach (var node in childnodes)
                            {
                                string target_id = null;
                                string result_id = null;

                                string nn = null;
                                string[] splitted_id = null;

                                nn = node.ToString();
                                allAnswersString.Add(nn);

                                // Splitting on '_' assumes area ids contain no underscore;
                                // "target-3_result-5" yields target 3 and piece 5.
                                splitted_id = nn.Split('_');
                                target_id = splitted_id[0].Replace("target-", "");
                                result_id = splitted_id[1].Replace("result-", "");
                                
                                // The saved pair is mapped back to its two areas by bare id; the
                                // piece's cropped_base64 supplies the restored image.
                                dragdropmodel result_wrap = wrappingDivs.Where(p => p.div_id == result_id).SingleOrDefault();
                                dragdropmodel target_wrap = wrappingDivs.Where(p => p.div_id == target_id).SingleOrDefault();
                                // Repeats the markup the drop handler appends, including the pair
                                // string as id and a remove_dropped call with both halves, so a
                                // restored piece can be removed like a fresh drop; &quot; keeps
                                // the inner quotes from ending the onclick attribute.
                                string insertDiv = "<div class=\"draggable-rel\" id=\"" + nn + "\"><img src=\"data:image/png;base64," + result_wrap.cropped_base64 + "\"><div class=\"clone-remove-btn\" onclick=\"remove_dropped(&quot;" + splitted_id[0] + "&quot;,&quot;" + splitted_id[1] + "&quot;)\"><span class=\"remove-icon\"></span></div></div>";
                                // Filling the placeholder gives the target a child div, which the
                                // drop handler checks before accepting another piece.
                                target_wrap.div = target_wrap.div.Replace("{div_html}", insertDiv);
                            }
                        }
                        string allOptions = null;
                        string allTargets = null;
                        string allDivs = null;
                        string allTargetIds = null;
                        string allTargetSharps = null;
                        foreach (dragdropmodel woo in wrappingDivs)
                        {
                            // Unfilled placeholders are removed so empty targets really are empty;
                            // the drag start handler highlights only targets whose html is empty.
                            main_div = main_div + woo.div.Replace("{div_html}", "") + "\r\n";
                        }

                        // answer_arr must be declared even without saved answers, since the drop
                        // and remove handlers push to it and splice it.
                        if (allAnswersString.Count > 0)
                        {
                            // Seeding answer_arr with restored pairs makes the length check count
                            // them together with new drops.
                            allOptions = "var answer_arr = " + new JavaScriptSerializer().Serialize(allAnswersString) + ";";
                        }
                        else
                        {
                            allOptions = "var answer_arr = [];";
                        }
                        // Serialize turns each list into a JSON array literal that is spliced
                        // directly into the script text.
                        allTargets = new JavaScriptSerializer().Serialize(TragetsDNDIds);
                        allDivs = new JavaScriptSerializer().Serialize(DivsOptions);
                        allTargetIds = new JavaScriptSerializer().Serialize(DivsTargets);
                        // Comma-joined #target- selectors form one jQuery selector matching every
                        // drop zone; the script puts it inside double quotes, so ids must not
                        // contain one.
                        allTargetSharps = string.Join(",", TargetsIdSharp);

                        // Argument order matters: correct pairs, piece ids, target ids, selector
                        // string, then the answer_arr declaration.
                        string pw = BuildDragDropScript(allTargets, allDivs, allTargetIds, allTargetSharps, allOptions);

                        // The provider's script tag is emitted before the drag-and-drop script.
                        string script_at_down_script = imageProvider.GetScriptTag() + "<script>" + pw + "</script>";
                        #endregion

                        // The main image comes first in main_img, followed by the absolutely
                        // positioned areas.
                        main_div = img_part_div_part + imgg + main_div + part_div_end;
                        return d1 + main_div + d2 + script_at_down_script;
                    }
                    else
                    {
                        return null;
                    }

                    #endregion
                }
                else if (question_type == 4)
                {
                    #region hotspot

                    // Hotspot: among m elements only those with t 1 become clickable regions, and
                    // c start values list the regions that must be selected.
                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        var wrappingDivs = new List<dragdropmodel>();
                        var allAnswersString = new List<string>();
                        // Correct region ids, taken from each c element's start attribute.
                        var allAnswerShapTargets = new List<string>();
                        var OptionsAreaTargets = new List<string>();

                        string d1 = "<div class=\"answer-class\" id=\"answer-" + contentEqID + "\">";
                        string d2 = "</div>";
                        string img_part_div_part = "<div id=\"main_img\">";
                        string main_div = null;
                        string part_div_end = "</div>";
                        string base64_img = null;
                        string imgg = null;

                        #region parse_image

                        try
                        {
                            var xml = new XmlDocument();
                            xml.LoadXml(map_value);
                            XmlNode map_div = xml.DocumentElement.SelectSingleNode("/map");
                            if (map_div != null)
                            {
                                XmlAttribute img_val = map_div.Attributes["img"];
                                imgg = "<img id=\"image\" src=\"" + img_val.Value + "\" />";  // image with base 64
                                // Stripped the same way as for drag-and-drop; here the base64 text
                                // is not used further.
                                base64_img = img_val.Value.Replace("data:image/jpeg;base64,", "").Replace("data:image/png;base64,", "");
                                var childnodes_one = xml.DocumentElement.SelectNodes("/map/m");
                                if (childnodes_one.Count > 0)
                                {
                                    foreach (XmlNode n in childnodes_one)
                                    {
                                        dragdropmodel dd = new dragdropmodel();
                                        XmlAttribute x1 = n.Attributes["x1"];
                                        XmlAttribute y1 = n.Attributes["y1"];
                                        XmlAttribute x2 = n.Attributes["x2"];
                                        XmlAttribute y2 = n.Attributes["y2"];
                                        XmlAttribute id = n.Attributes["id"];
                                        XmlAttribute t = n.Attributes["t"];
                                        int mx = Convert.ToInt32(x1.Value);
                                        int my = Convert.ToInt32(y1.Value);
                                        int mxx = Convert.ToInt32(x2.Value);
                                        int myy = Convert.ToInt32(y2.Value);
                                        int area_type = Convert.ToInt32(t.Value);
                                        string area_id = id.Value;

                                        int actual_width, actual_height;
                                        actual_width = Math.Abs(mx - mxx);
                                        actual_height = Math.Abs(my - myy);

                                        if (area_type == 1)       //div == result
                                        {
                                            // The area id is used bare as the element id and as
                                            // the option_click argument in single quotes;
                                            // {selected_div} marks where the selected class is
                                            // inserted.
                                            dd.div = "<div id=\"" + area_id + "\" onclick=\"option_click('" + area_id + "')\" style=\"position:absolute; top:" + my.ToString() + "px; left:" + mx.ToString() + "px; width:" + actual_width.ToString() + "px; height:" + actual_height.ToString() + "px \" class=\"hotspot-div{selected_div}\"></div>";
                                            dd.div_type = 1;
                                            dd.div_id = area_id;
                                            wrappingDivs.Add(dd);
                                            OptionsAreaTargets.Add(area_id);
                                        }
                                    }
                                }
                                // Only start is read from c elements; stop is not used for
                                // hotspots.
                                var childnodes = xml.DocumentElement.SelectNodes("/map/c");
                                if (childnodes.Count > 0)
                                {
                                    foreach (XmlNode n in childnodes)
                                    {
                                        XmlAttribute x1 = n.Attributes["start"];
                                        allAnswerShapTargets.Add(x1.Value);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        #endregion

                        // Restores saved selections: answers must be an array of region ids, and
                        // each matching region gets " hotspot-div-selected", giving the exact
                        // class string option_click tests for.
                        if (user_answer_json != null)
                        {
                            var childnodes = JObject.Parse(user_answer_json)["answers"].Children();
                            foreach (var node in childnodes)
                            {
                                string nn = null;
                                nn = node.ToString();
                                allAnswersString.Add(nn);
                                dragdropmodel singlewrap = wrappingDivs.Where(p => p.div_id == nn).SingleOrDefault();
                                singlewrap.div = singlewrap.div.Replace("{selected_div}", " hotspot-div-selected");
                            }
                        }

                        string allOptions = null;
                        string allTargetSharps = null;
                        string allOptionsAreaTargets = null;

                        foreach (dragdropmodel woo in wrappingDivs)
                        {
                            // Removes the placeholder from regions that were not restored.
                            main_div = main_div + woo.div.Replace("{selected_div}", "") + "\r\n";
                        }

                        if (allAnswersString.Count > 0)
                        {
                            // Seeds answer_arr with the restored selections so they count towards
                            // the length check.
                            allOptions = "var answer_arr = " + new JavaScriptSerializer().Serialize(allAnswersString) + ";";
                        }
                        else
                        {
                            allOptions = "var answer_arr = [];";
                        }
                        // Despite its name this holds the correct region ids as a JSON array,
                        // passed on as correct_arr.
                        allTargetSharps = new JavaScriptSerializer().Serialize(allAnswerShapTargets);
                        allOptionsAreaTargets = new JavaScriptSerializer().Serialize(OptionsAreaTargets);

                        // The result of BuildHotspotScript is wrapped in one script tag here; no
                        // provider script is added for hotspots.
                        string script_at_down_script = "<script>" + BuildHotspotScript(allTargetSharps, allOptionsAreaTargets, allOptions) + "</script>";

                        main_div = img_part_div_part + imgg + main_div + part_div_end;
                        return d1 + main_div + d2 + script_at_down_script;
                    }
                    else
                    {
                        return null;
                    }

                    #endregion
                }
                else if (question_type == 5)
                {
                    #region fill_in_the_blank

                    // Fill-in-the-blank expects exactly one answer row; its trimmed content is the
                    // expected text.
                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        string d1 = "<div class=\"answer-class\" id=\"answer-" + contentEqID + "\">";
                        string d2 = "</div>";
                        // SingleOrDefault throws InvalidOperationException when more than one
                        // answer row is given.
                        string answers_return_from_db = answers_list.Select(p => p.qAnswerContent).SingleOrDefault().Trim();
                        string str_answer = null;
                        if (user_answer_json != null)
                        {
                            // Here answers is a single value rather than an array; for a JSON
                            // string ToString returns the text without JSON quotes.
                            str_answer = JObject.Parse(user_answer_json)["answers"].ToString();
                        }
                        if (str_answer == null)
                        {
                            // Both values are HTML-encoded so quotes or angle brackets cannot end
                            // the value attribute; the browser decodes them again when the script
                            // reads .value.
                            answer_result = "<form> <label for=\"input_name\">Answer Area:</label> <input type=\"text\" id=\"answer-input\" name=\"input_name\" value=\"\" /></form> <input type=\"hidden\" id=\"correct-answer-input\" value=\"" + System.Net.WebUtility.HtmlEncode(answers_return_from_db) + "\" />";
                        }
                        else
                        {
                            answer_result = "<form> <label for=\"input_name\">Answer Area:</label> <input type=\"text\" id=\"answer-input\" name=\"input_name\" value=\"" + System.Net.WebUtility.HtmlEncode(str_answer) + "\" /></form> <input type=\"hidden\" id=\"correct-answer-input\" value=\"" + System.Net.WebUtility.HtmlEncode(answers_return_from_db) + "\" />";
                        }
                        // BuildTextInputScript binds immediately rather than inside
                        // $(document).ready, so it must come after the markup that holds
                        // #answer-input.
                        string answer_script = "<script>" + BuildTextInputScript() + "</script>";
                        return d1 + answer_result + d2 + answer_script;
                    }
                    else
                    {
                        return null;
                    }

                    #endregion
                }
                else if (question_type == 6)
                {
                    // Simulation: no answer markup; the script posts a_is_correct true with an
                    // empty answers list as soon as the page is ready.
                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        string answer_script = "<script>$(document).ready(function() {var myAnswerObject = new Object();var answer_is_correct = true;var answer_values = [];" +
                        "var question_id = $('#q_id').val();var question_type = $('#q_type').val();" +
                        "var question_index = $('#q_selected_index').val();myAnswerObject.q_id = question_id;myAnswerObject.q_type = question_type;" +
                        "myAnswerObject.q_index = question_index;" +
                        "myAnswerObject.a_is_correct = answer_is_correct;" +
                        "myAnswerObject.answers = answer_values;" +
                        "window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));});</script>";

                        // Returned without any wrapper div, so nothing visible is added for this
                        // type.
                        return answer_script;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }

                #endregion
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each Replace is one left-to-right pass, triple before double, so runs shrink but not
        /// always to one. Four self-closing breaks become one (three to one, leaving two, then two
        /// to one), while five become two (three to one leaves three, then two to one leaves two).
        /// Spaced and unspaced forms are separate patterns, so a mixed run such as "&lt;br
        /// /&gt;&lt;br&gt;" is left alone.
        /// </summary>
        public string CollapseBreaks(string str)
        {
            str = str.Replace("<br /><br /><br />", "<br />").Replace("<br /><br />", "<br />").Replace("<br /> <br /> <br />", "<br />").Replace("<br /> <br />", "<br />");
            // Plain <br> forms get the same triple-then-double passes as the self-closing forms
            // above.
            str = str.Replace("<br><br><br>", "<br>").Replace("<br><br>", "<br>").Replace("<br> <br> <br>", "<br>").Replace("<br> <br>", "<br>");
            return str;
        }

        /// <summary>
        /// Decodes base64 image data, cuts out wid by hei pixels starting at (x, y) and returns the
        /// piece as base64 PNG without a data URL prefix. Any exception, including invalid base64,
        /// unreadable image data or a zero width or height, which the Bitmap constructor rejects,
        /// returns null.
        /// </summary>
        public static string CropImageToBase64(string base64, int x, int y, int wid, int hei)
        {
            try
            {
                // The source stream stays open until the end, as GDI+ needs for a Bitmap loaded
                // from a stream.
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64)))
                {
                    using System.Drawing.Image i = new Bitmap(ms);

                    //Cropping algorithm
                    if (i.Height < hei)
                    {
                        // Width and height are capped at the image size, but the cap does not take
                        // the start point into account.
                        hei = i.Height;
                    }
                    if (i.Width < wid)
                    {
                        wid = i.Width;
                    }

                    using Bitmap bitmap = new Bitmap(wid, hei, PixelFormat.Format24bppRgb);
                    // The 24-bit format carries no alpha channel. DrawImage below uses explicit
                    // pixel rectangles, so this resolution only sets the metadata stored in the
                    // PNG.
                    bitmap.SetResolution(72, 72);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        // Source and destination rectangles have the same size, so the piece is
                        // copied at 1:1 scale from (x, y) onto the whole new bitmap.
                        g.DrawImage(i,
                        new Rectangle(0, 0, wid, hei),
                        x, y, wid, hei,
                        GraphicsUnit.Pixel);
                    }
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // PNG keeps the piece lossless; the caller adds the data:image/png;base64,
                        // prefix itself.
                        bitmap.Save(stream, ImageFormat.Png);
                        return Convert.ToBase64String(stream.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns script text without a script tag. correct_arr_response, options_arr_response and
        /// targets_arr_response must be JSON array literals, targets_ids_string a comma-joined
        /// jQuery selector, and from_answer_array a full statement declaring answer_arr; all are
        /// spliced in verbatim. Dragging moves a clone and the drop appends a copy, so the original
        /// piece stays in place and can be used again.
        /// </summary>
        public string BuildDragDropScript(string correct_arr_response, string options_arr_response, string targets_arr_response, string targets_ids_string, string from_answer_array)
        {
            // A drop is accepted only into a target without a child div; it records "<target
            // id>_<piece id>" in answer_arr and posts after each drop. The answer is correct only
            // when answer_arr has as many entries as correct_arr and each entry is in correct_arr;
            // otherwise false is posted. remove_dropped deletes the element and its entry and
            // posts false. Example: correct ["target-3_result-5"], dropping result-5 on target-3
            // posts true.
            return "var myAnswerObject = new Object();" +
                        "var options_arr = [];" +
                        "var targets_arr = [];" +
                        "var correct_arr = [];" +
                        "var user_arr = [];" +
                        from_answer_array +
                        "var answer_is_correct = false;" +
                        "var targets_ids_string;" +
                        "$(function () {" +
                        "var question_id = $('#q_id').val();" +
                        "var question_type = $('#q_type').val();" +
                        "var question_index = $('#q_selected_index').val();" +
                        "myAnswerObject.q_index = question_index;" +
                        "myAnswerObject.q_id = question_id;" +
                        "myAnswerObject.q_type = question_type;" +
                        "correct_arr =" + correct_arr_response + ";" +
                        "options_arr =" + options_arr_response + ";" +
                        "targets_arr =" + targets_arr_response + ";" +
                        "targets_ids_string = \"" + targets_ids_string + "\";" +
                        "options_arr.forEach(function(item) {" +
                            "$(\"#\" + item).draggable({" +
                                        "revert: \"invalid\"," +
                                        "scroll: false," +
                                        "helper: \'clone\'," +
                                        "start: function( event, ui ) {" +
                                                "$(this).addClass(\"highlight-draggable\");" +
                                                "targets_arr.forEach(function(item_tar) {" +
                                                    "var target_html_check = $(\'#\' + item_tar).html();" +
                                                    "if (target_html_check.length == 0) {" +
                                                        "$(\'#\' + item_tar).addClass(\"highlight-droppable\");" +
                                                    "}" +
                                                "});" +
                                            "}," +
                                        "stop: function( event, ui ) {" +
                                            "$(this).removeClass(\"highlight-draggable\");" +
                                            "$(targets_ids_string).removeClass(\"highlight-droppable\");" +
                                            "}" +
                                        "});" +
                                    "});" +
                "$(targets_ids_string).droppable({" +
                "drop: function(event, ui) { if ($(this).children('div').length == 0) {" +
                "var id = $(ui.draggable).attr('id'); var toy = $(ui.draggable).html();" +
                "var box = $(this).attr('id'); var remove_btn_html = \"onclick=\'remove_dropped(\"+ \"\\\"\" +box+\"\\\"\" +\",\"+ \"\\\"\"+id+\"\\\"\" +\")\'\";"+
                "$(\'#\' + box).append(\"<div class='draggable-rel' id='\" + box + \"_\" + id + \"'>\" + toy + \" <div class='clone-remove-btn' \" + remove_btn_html + \"><span class='remove-icon'></span></div></div>\");" +
                "var answer_single = box + '_' + id;" +
                "answer_arr.push(answer_single);" +
                "if (answer_arr.length == correct_arr.length) {" +
                "var wrong_answer_arr = [];" +
                "answer_arr.forEach(function(item) {" +
                "if (jQuery.inArray(item, correct_arr) === -1) {" +
                "wrong_answer_arr.push(item);}});" +
                "if (wrong_answer_arr.length == 0) {" +
                "answer_is_correct = true;" +
                "myAnswerObject.answers = answer_arr;" +
                "myAnswerObject.a_is_correct = answer_is_correct;" +
                "window.dotNetMessage.get_message(JSON.stringify(myAnswerObject)); } else {" +
                "answer_is_correct = false;" +
                "myAnswerObject.answers = answer_arr;" +
                "myAnswerObject.a_is_correct = answer_is_correct;" +
                "window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));}} else {answer_is_correct = false; myAnswerObject.answers = answer_arr; myAnswerObject.a_is_correct = answer_is_correct; window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));}}}});});" +
                "function remove_dropped(box, id) {" +
                "$(\"#\" + box + '_' + id).remove();" +
                "var i = $.inArray(box + '_' + id, answer_arr);" +
                    "if (i >= 0) {" +              
                            "answer_arr.splice(i, 1); " +
                            "answer_is_correct = false;" +
                            "myAnswerObject.answers = answer_arr;" +
                            "myAnswerObject.a_is_correct = answer_is_correct;" +
                            "window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "}" +
        "};";
        }

        /// <summary>
        /// Returns script text defining option_click, which each region's onclick calls. A click
        /// toggles by comparing the class attribute with the exact string "hotspot-div
        /// hotspot-div-selected", so any further class on a region sends clicks to the adding
        /// branch, which pushes the id again.
        /// </summary>
        public string BuildHotspotScript(string correct_arr_json, string option_ids_json, string answer_arr_declaration)
        {
            // After each toggle the result is posted: correct only when answer_arr has the length
            // of correct_arr and each entry is in it. Example: correct ["a1", "a3"]; selecting a1
            // posts false, then a3 posts true, and deselecting a1 posts false again.
            return "var myAnswerObject = new Object();" +
                        "var answer_is_correct = false;" +
                        answer_arr_declaration +
                        "var correct_arr =" + correct_arr_json + ";" +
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
                "if (answer_arr.length == correct_arr.length) { var wrong_answer_arr = []; answer_arr.forEach(function(item) { if (jQuery.inArray(item, correct_arr) === -1){ wrong_answer_arr.push(item); }}); if (wrong_answer_arr.length == 0) { answer_is_correct = true; myAnswerObject.answers = answer_arr; myAnswerObject.a_is_correct = answer_is_correct; window.dotNetMessage.get_message(JSON.stringify(myAnswerObject)); } else { answer_is_correct = false; myAnswerObject.answers = answer_arr; myAnswerObject.a_is_correct = answer_is_correct; window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));}} else {answer_is_correct = false; myAnswerObject.answers = answer_arr; myAnswerObject.a_is_correct = answer_is_correct; window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));}};";
        }

        /// <summary>
        /// Returns script text that checks the typed answer on every keyup and posts the trimmed
        /// text with the result.
        /// </summary>
        public string BuildTextInputScript()
        {
            // Both sides are trimmed and compared by exact, case-sensitive equality: "abc "
            // matches "abc", but "ABC" does not.
            return "$(\"#answer-input\").keyup(function () {" +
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
            "if(input_str == correct_str)" +
            "{" +
                "answer_is_correct = true;" +
                "myAnswerObject.answers = input_str;" +
                "myAnswerObject.a_is_correct = answer_is_correct;" +
                "window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "}" +
            "else" +
            "{" +
                "answer_is_correct = false;" +
                "myAnswerObject.answers = input_str;" +
                "myAnswerObject.a_is_correct = answer_is_correct;" +
                "window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));" +
            "}" +
    "});";
        }
    }
}
