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
    class QuestionHtmlRenderer
    {
        DatalayerClass data = new DatalayerClass();
        EmbeddedImageProvider imageProvider = new EmbeddedImageProvider();

        public string GetShowMessageScript()
        {
            return "<script>function ShowDotNetMessage(){$(\"#explaination\").show();}</script>";
        }

        public string BuildQuestionHtml(string is_content, int? esid, string eq_id, string map_value, int indexx, SessionExamViewModel session_details)
        {
            if (is_content != null)
            {
                if (esid == 1)
                {
                    #region hotspot

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + eq_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + esid + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + indexx + "\" />";
               
                    string c1 = "<div id=\"" + eq_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + is_content + c2;
                    
                    #endregion
                }
                else if (esid == 2)
                {
                    #region hotspot multiple

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + eq_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + esid + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + indexx + "\" />";
                    string c1 = "<div id=\"" + eq_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + is_content + c2;

                    #endregion
                }
                else if (esid == 3)
                {
                    #region drag_and_drop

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
                        catch (Exception e1)
                        {
                            string eMessage = e1.Message;
                        }

                        try
                        {
                            is_content = is_content.Replace(img_start, "class=\"hide\"");
                        }
                        catch (Exception e1)
                        {
                            string eMessage = e1.Message;
                        }
                    }

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + eq_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + esid + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + indexx + "\" />";
                    string c1 = "<div id=\"" + eq_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + is_content + c2;
                    
                    #endregion
                }
                else if (esid == 4)
                {
                    #region drag_and_drop multiple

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
                        catch (Exception e1)
                        {
                            string eMessage = e1.Message;
                        }

                        try
                        {
                            is_content = is_content.Replace(img_start, "class=\"hide\"");
                        }
                        catch (Exception e1)
                        {
                            string eMessage = e1.Message;
                        }
                    }

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + eq_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + esid + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + indexx + "\" />";
                    string c1 = "<div id=\"" + eq_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + is_content + c2;
                    
                    #endregion
                }
                else if (esid == 5)
                {
                    #region drag_and_drop multimedia

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + eq_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + esid + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + indexx + "\" />";
                    string c1 = "<div id=\"" + eq_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + is_content + c2;
                    
                    #endregion
                }
                else if (esid == 6)
                {
                    #region click_area

                    string question_html = "<input type=\"hidden\" id=\"q_id\" value=\"" + eq_id + "\" /><input type=\"hidden\" id=\"q_type\" value=\"" + esid + "\" /><input type=\"hidden\" id=\"q_selected_index\" value=\"" + indexx + "\" />";
                    string c1 = "<div id=\"" + eq_id + "\">";
                    string c2 = "</div>";
                    return question_html + c1 + is_content + c2;
         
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

        public string BuildExplanationHtml(string e_explain, int? eq_type, string contentEqID, List<AnswersList> answers, SessionExamViewModel session_details)
        {
            if (e_explain != null)
            {
                string exp_start = null;
                string exp_end = "</div>";
                string exp_value = null;
                string correct_str = null;

                #region find_hyperlink_and_find_https

                try
                {
                    // Links already in the text and addresses inside tags are passed over.
                    e_explain = Regex.Replace(e_explain, @"(?i:<a\b[\s\S]*?</a>)|<[^<>]*>|((http|ftp|https):\/\/[\w\-_]+(\.[\w\-_]+)+([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?)", m => m.Groups[1].Success ? "<a href='" + m.Value + "'>" + m.Value + "</a>" : m.Value);
                }
                catch (Exception e)
                {
                }

                #endregion

                #region check_exam_type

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

                if (eq_type == 3 || eq_type == 4)
                {
                    correct_str = answers.Select(p => p.qAnswerContent).SingleOrDefault().ToString();

                    exp_value = exp_value + "<p><b>Answer:</b></p>" + "<p>" + correct_str + "</p>";
                    if (e_explain != null && e_explain != "")
                    {
                        exp_value = exp_value + "<p><b>Explanation:</b></p>" + e_explain;
                    }
                }
                else if (eq_type == 5)
                {
                    correct_str = answers.Select(p => p.qAnswerContent).SingleOrDefault().ToString();

                    exp_value = exp_value + "<p><b>Answer: " + correct_str + "</b></p>";
                    if (e_explain != null && e_explain != "")
                    {
                        exp_value = exp_value + "<p><b>Explanation:</b></p>" + e_explain;
                    }
                }
                else if (eq_type == 6)
                {
                    exp_start = "<div class=\"show\" id=\"explaination\">";

                    correct_str = answers.Select(p => p.qAnswerContent).SingleOrDefault();

                    exp_value = exp_value + "<p><b>Answer: " + correct_str + "</b></p>";
                    if (e_explain != null && e_explain != "")
                    {
                        exp_value = exp_value + "<p><b>Explanation:</b></p>" + e_explain;
                    }
                }
                else
                {
                    string num_answers = null;
                    int i = 0;
                    List<string> str_arr = new List<string>();
                    foreach (AnswersList als in answers.OrderBy(p => p.AnswerId))
                    {
                        if (als.qCorrect == 1)
                        {
                            string return_answ = null;
                            return_answ = data.getAlphabet(i);
                            str_arr.Add(return_answ);
                        }
                        i++;
                    }
                    num_answers = string.Join(",", str_arr);

                    exp_value = exp_value + "<p><b>Answer: " + num_answers + "</b></p>";
                    if (e_explain != null && e_explain != "")
                    {
                        exp_value = exp_value + "<p><b>Explanation:</b></p>" + e_explain;
                    }
                }

                #endregion

                return exp_start + exp_value + exp_end;
            }
            else
            {
                return null;
            }
        }

        public string BuildAnswerHtml(int? ac_type, string contentEqID, List<AnswersList> answers_list, string map_value, string ja_value, SessionExamViewModel session_details)
        {
            if (answers_list != null)
            {
                string answer_result = null;
                
                #region check_exam_type
                
                if (ac_type == 1)
                {
                    #region hotspot

                    string answer_script = null;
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
                        answer_script = "<script>$(document).ready(function() {$('input[name=\"radio[]\"]').each(function() {var input_value = $(this).val();" +
                                        "var input_id = $(this).attr('id');if (input_value == 'correct') {" +
                                        "$('#lbl-' + input_id).addClass('correct');}else if (input_value == \"\" && $('#' + input_id).is(\":checked\")) {$('#lbl-' + input_id).addClass('incorrect')}" +
                                        "});$(\"input[name = 'radio[]']\").prop(\"disabled\", true);})</script>";
                    }

                    string d1 = "<div class=\"answer-class\" id=\"answer-" + contentEqID + "\">";
                    string d2 = "</div>";

                    int i = 0;
                    foreach (AnswersList answers in answers_list.OrderBy(p => p.AnswerId))
                    {
                        string alph = null;
                        alph = data.getAlphabet(i);
                        answer_result = answer_result + "<label id=\"lbl-" + alph + "\" class=\"single-container\">";
                        answer_result = answer_result + CollapseBreaks("<b>" + alph + ".</b> " + answers.qAnswerContent.Replace("<p>", "").Replace("</p>", ""));
                        if (answers.qCorrect == 1)
                        {
                            if (answers.selectedCorrect == true)
                            {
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
                    return d1 + answer_result + d2 + answer_script;
                    
                    #endregion
                }
                else if (ac_type == 2)
                {
                    #region hotspot_multiple

                    string answer_script = null;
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
                else if (ac_type == 3)
                {
                    #region drag_and_drop

                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        var wrappingDivs = new List<dragdropmodel>();
                        var allAnswersString = new List<string>();
                        var TragetsDNDIds = new List<string>();
                        var DivsOptions = new List<string>();
                        var DivsTargets = new List<string>();
                        var TargetsIdSharp = new List<string>();

                        string d1 = "<div class=\"answer-class\" id=\"answer-" + contentEqID + "\">";
                        string d2 = "</div>";
                        string img_part_div_part = "<div id=\"main_img\">";
                        string main_div = null;
                        string part_div_end = "</div>";
                        string base64_img = null;
                        string imgg = null;

                        #region drag_and_drop_images

                        try
                        {
                            var xml = new XmlDocument();
                            xml.LoadXml(map_value);
                            XmlNode map_div = xml.DocumentElement.SelectSingleNode("/map");
                            if (map_div != null)
                            {
                                XmlAttribute img_val = map_div.Attributes["img"];
                                imgg = "<img id=\"image\" src=\"" + img_val.Value + "\" />";
                                base64_img = img_val.Value.ToString().Replace("data:image/jpeg;base64,", "").Replace("data:image/png;base64,", "");
                                var childnodes_one = xml.DocumentElement.SelectNodes("/map/m");
                                if (childnodes_one.Count > 0)
                                {
                                    foreach (XmlNode n in childnodes_one)
                                    {
                                        dragdropmodel dd = new dragdropmodel();
                                        int mx, my, mxx, myy, start_div;
                                        string start_click_div;
                                        XmlAttribute x1 = n.Attributes["x1"];
                                        XmlAttribute y1 = n.Attributes["y1"];
                                        XmlAttribute x2 = n.Attributes["x2"];
                                        XmlAttribute y2 = n.Attributes["y2"];
                                        XmlAttribute id = n.Attributes["id"];
                                        XmlAttribute t = n.Attributes["t"];

                                        mx = Convert.ToInt32(x1.Value);
                                        my = Convert.ToInt32(y1.Value);
                                        mxx = Convert.ToInt32(x2.Value);
                                        myy = Convert.ToInt32(y2.Value);
                                        start_div = Convert.ToInt32(t.Value);
                                        start_click_div = id.Value;

                                        int actual_width, actual_height;
                                        actual_width = Math.Abs(mx - mxx);
                                        actual_height = Math.Abs(my - myy);

                                        if (start_div == 1)       //div == result
                                        {
                                            string get_crop_image = null;
                                            get_crop_image = CropImageToBase64(base64_img, mx, my, actual_width, actual_height);
                                            dd.div = "<div id=\"result-" + start_click_div + "\" style=\"position:absolute; top:" + my.ToString() + "px; left:" + mx.ToString() + "px; width:" + actual_width.ToString() + "px; height:" + actual_height.ToString() + "px \"><img src=\"data:image/png;base64," + get_crop_image + "\"/></div>";
                                            dd.div_type = 1;
                                            dd.div_id = start_click_div;
                                            dd.cropped_base64 = get_crop_image;
                                            wrappingDivs.Add(dd);
                                            DivsOptions.Add("result-" + start_click_div);
                                        }
                                        else
                                        {
                                            dd.div = "<div id=\"target-" + start_click_div + "\" style=\"position:absolute; top:" + my.ToString() + "px; left:" + mx.ToString() + "px; width:" + actual_width.ToString() + "px; height:" + actual_height.ToString() + "px \">{div_html}</div>";
                                            dd.div_type = 1;
                                            dd.div_id = start_click_div;
                                            wrappingDivs.Add(dd);
                                            DivsTargets.Add("target-" + start_click_div);
                                            TargetsIdSharp.Add("#target-" + start_click_div);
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
                                        TragetsDNDIds.Add("target-" + x2.Value + "_result-" + x1.Value);
                                    }
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            string eMessage = e1.Message;
                        }

                        #endregion

                        #region drag_and_drop_answer_area

                        if (ja_value != null)
                        {
                            var childnodes = JObject.Parse(ja_value)["answers"].Children();
                            foreach (var node in childnodes)
                            {
                                string draggable_id = null;
                                string dropped_target_id = null;

                                string nn = null;
                                string[] splitted_id = null;

                                nn = node.ToString();
                                allAnswersString.Add(nn);

                                splitted_id = nn.Split('_');
                                draggable_id = splitted_id[0].Replace("target-", "");
                                dropped_target_id = splitted_id[1].Replace("result-", "");
                                
                                dragdropmodel singlewrap = wrappingDivs.Where(p => p.div_id == dropped_target_id).SingleOrDefault();
                                dragdropmodel singlewrap2 = wrappingDivs.Where(p => p.div_id == draggable_id).SingleOrDefault();
                                string cropedStr = null;
                                string insertDiv = null;
                                cropedStr = singlewrap.cropped_base64;
                                insertDiv = "<div class=\"draggable-rel\" id=\"" + nn + "\"><img src=\"data:image/png;base64," + cropedStr + "\"><div class=\"clone-remove-btn\" onclick=\"remove_dropped(&quot;" + splitted_id[0] + "&quot;,&quot;" + splitted_id[1] + "&quot;)\"><span class=\"remove-icon\"></span></div></div>";
                                singlewrap2.div = singlewrap2.div.Replace("{div_html}", insertDiv);
                            }
                        }
                        string allOptions = null;
                        string allTargets = null;
                        string allDivs = null;
                        string allTargetIds = null;
                        string allTargetSharps = null;
                        foreach (dragdropmodel woo in wrappingDivs)
                        {
                            main_div = main_div + woo.div.Replace("{div_html}", "") + "\r\n";
                        }

                        if (allAnswersString.Count > 0)
                        {
                            string answer_converted = null;
                            answer_converted = new JavaScriptSerializer().Serialize(allAnswersString);
                            allOptions = "var answer_arr = " + answer_converted + ";";
                        }
                        else
                        {
                            allOptions = "var answer_arr = [];";
                        }
                        allTargets = new JavaScriptSerializer().Serialize(TragetsDNDIds);
                        allDivs = new JavaScriptSerializer().Serialize(DivsOptions);
                        allTargetIds = new JavaScriptSerializer().Serialize(DivsTargets);
                        allTargetSharps = string.Join(",", TargetsIdSharp);

                        string pw = null;
                        pw = BuildDragDropScript(allTargets, allDivs, allTargetIds, allTargetSharps, allOptions);

                        string script_at_down_script = imageProvider.GetScriptTag() + "<script>" + pw + "</script>";
                        #endregion

                        main_div = img_part_div_part + imgg + main_div + part_div_end;
                        return d1 + main_div + d2 + script_at_down_script;
                    }
                    else
                    {
                        return null;
                    }

                    #endregion
                }
                else if (ac_type == 4)
                {
                    #region drag_and_drop_multiple

                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        var wrappingDivs = new List<dragdropmodel>();
                        var allAnswersString = new List<string>();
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
                                base64_img = img_val.Value.ToString().Replace("data:image/jpeg;base64,", "").Replace("data:image/png;base64,", "");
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
                                        int start_div = Convert.ToInt32(t.Value);
                                        string start_click_div = id.Value;

                                        int actual_width, actual_height;
                                        actual_width = Math.Abs(mx - mxx);
                                        actual_height = Math.Abs(my - myy);

                                        if (start_div == 1)       //div == result
                                        {
                                            dd.div = "<div id=\"" + start_click_div + "\" onclick=\"option_click('" + start_click_div + "')\" style=\"position:absolute; top:" + my.ToString() + "px; left:" + mx.ToString() + "px; width:" + actual_width.ToString() + "px; height:" + actual_height.ToString() + "px \" class=\"hotspot-div{selected_div}\"></div>";
                                            dd.div_type = 1;
                                            dd.div_id = start_click_div;
                                            wrappingDivs.Add(dd);
                                            OptionsAreaTargets.Add(start_click_div);
                                        }
                                    }
                                }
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
                        catch (Exception e1)
                        {
                            string eMessage = e1.Message;
                        }

                        #endregion

                        if (ja_value != null)
                        {
                            var childnodes = JObject.Parse(ja_value)["answers"].Children();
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
                            main_div = main_div + woo.div.Replace("{selected_div}", "") + "\r\n";
                        }

                        if (allAnswersString.Count > 0)
                        {
                            string answer_converted = null;
                            answer_converted = new JavaScriptSerializer().Serialize(allAnswersString);
                            allOptions = "var answer_arr = " + answer_converted + ";";
                        }
                        else
                        {
                            allOptions = "var answer_arr = [];";
                        }
                        allTargetSharps = new JavaScriptSerializer().Serialize(allAnswerShapTargets);
                        allOptionsAreaTargets = new JavaScriptSerializer().Serialize(OptionsAreaTargets);

                        string allOPImg = null;

                        allOPImg = BuildHotspotScript(allTargetSharps, allOptionsAreaTargets, allOptions);
                        string script_at_down_script = "<script>" + allOPImg + "</script>";

                        main_div = img_part_div_part + imgg + main_div + part_div_end;
                        return d1 + main_div + d2 + script_at_down_script;
                    }
                    else
                    {
                        return null;
                    }

                    #endregion
                }
                else if (ac_type == 5)
                {
                    #region dd_multimedia

                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        string d1 = "<div class=\"answer-class\" id=\"answer-" + contentEqID + "\">";
                        string d2 = "</div>";
                        string answers_return_from_db = answers_list.Select(p => p.qAnswerContent).SingleOrDefault().Trim();
                        string str_answer = null;
                        if (ja_value != null)
                        {
                            str_answer = JObject.Parse(ja_value)["answers"].ToString();
                        }
                        if (str_answer == null)
                        {
                            answer_result = "<form> <label for=\"input_name\">Answer Area:</label> <input type=\"text\" id=\"answer-input\" name=\"input_name\" value=\"\" /></form> <input type=\"hidden\" id=\"correct-answer-input\" value=\"" + System.Net.WebUtility.HtmlEncode(answers_return_from_db) + "\" />";
                        }
                        else
                        {
                            answer_result = "<form> <label for=\"input_name\">Answer Area:</label> <input type=\"text\" id=\"answer-input\" name=\"input_name\" value=\"" + System.Net.WebUtility.HtmlEncode(str_answer) + "\" /></form> <input type=\"hidden\" id=\"correct-answer-input\" value=\"" + System.Net.WebUtility.HtmlEncode(answers_return_from_db) + "\" />";
                        }
                        string i_m_script = null;
                        i_m_script = BuildTextInputScript();
                        string answer_script = "<script>" + i_m_script + "</script>";
                        return d1 + answer_result + d2 + answer_script;
                    }
                    else
                    {
                        return null;
                    }

                    #endregion
                }
                else if (ac_type == 6)
                {
                    if (session_details.session_type == 1 || session_details.session_type == 2)
                    {
                        string answer_script = "<script>$(document).ready(function() {var myAnswerObject = new Object();var answer_is_correct = true;var answer_values = [];" +
                        "var question_id = $('#q_id').val();var question_type = $('#q_type').val();" +
                        "var question_index = $('#q_selected_index').val();myAnswerObject.q_id = question_id;myAnswerObject.q_type = question_type;" +
                        "myAnswerObject.q_index = question_index;" +
                        "myAnswerObject.a_is_correct = answer_is_correct;" +
                        "myAnswerObject.answers = answer_values;" +
                        "window.dotNetMessage.get_message(JSON.stringify(myAnswerObject));});</script>";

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

        public string CollapseBreaks(string str)
        {
            str = str.Replace("<br /><br /><br />", "<br />").Replace("<br /><br />", "<br />").Replace("<br /> <br /> <br />", "<br />").Replace("<br /> <br />", "<br />");
            str = str.Replace("<br><br><br>", "<br>").Replace("<br><br>", "<br>").Replace("<br> <br> <br>", "<br>").Replace("<br> <br>", "<br>");
            return str;
        }

        public static string CropImageToBase64(string base64, int x, int y, int wid, int hei)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64)))
                {
                    using System.Drawing.Image i = new Bitmap(ms);

                    //Cropping algorithm
                    if (i.Height < hei)
                    {
                        hei = ((Image)i).Height;
                    }
                    if (i.Width < wid)
                    {
                        wid = ((Image)i).Width;
                    }

                    using Bitmap bitmap = new Bitmap(wid, hei, PixelFormat.Format24bppRgb);
                    bitmap.SetResolution(72, 72);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.DrawImage(i,
                        new Rectangle(0, 0, wid, hei),
                        x, y, wid, hei,
                        GraphicsUnit.Pixel);
                    }
                    using (MemoryStream stream = new MemoryStream())
                    {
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

        public string BuildDragDropScript(string a, string b, string c, string e, string from_answer_array)
        {
            string str_script = null;
            str_script = "var myAnswerObject = new Object();" +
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
                        "correct_arr =" + a + ";" +
                        "options_arr =" + b + ";" +
                        "targets_arr =" + c + ";" +
                        "targets_ids_string = \"" + e + "\";" +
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
            return str_script;
        }

        public string BuildHotspotScript(string a, string b, string c)
        {
            string str_script = null;
            str_script = "var myAnswerObject = new Object();" +
                        "var answer_is_correct = false;" +
                        c +
                        "var correct_arr =" + a + ";" +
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
            return str_script;
        }

        public string BuildTextInputScript()
        {
            string str_script = null;
            str_script = "$(\"#answer-input\").keyup(function () {" +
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
            return str_script;
        }
    }
}
