/*
 * Parses exam XML strings with XmlDocument into an XMLExamDetailViewModel header,
 * XMLSectionViewModel topics and XMLQuestionsListViewModel questions. Every method reparses its
 * input on its own, and none shares state with another. At import, ParseExamXml or
 * ParseExamXmlAsync yields the header, a section count and a JSON summary of question types.
 * SaveExamFile or SaveExamFileAlt then writes these as an ExamFile row, copying activation fields
 * from an earlier activated row that has not expired. When a session starts, LoadExamFileAsync
 * checks the file against its stored row and picks the questions the session asks for, while
 * ParseSessionQuestionsAsync rebuilds a saved session from its JSON.
 */
using CaldaBex;
using ListShuffling;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace ExamImport
{
    /// <summary>
    /// Holds no fields. Every method starts from a fresh XmlDocument or a fresh MyDBContext, so no
    /// call depends on an earlier call to the same instance.
    /// </summary>
    class ExamXmlParser
    {
        /// <summary>
        /// Returns (section count, exam header, error message, summary JSON) for an import. The
        /// whole parse runs inside Task.Run and fills the locals declared above through the
        /// closure. Any exception becomes the error message, and the other items keep whatever had
        /// been filled so far. The count and JSON stay 0 and null unless the matching branch below
        /// sets them.
        /// </summary>
        public async Task<Tuple<int, XMLExamDetailViewModel, string, String>> ParseExamXmlAsync(string input_xml)
        {
            List<XMLQuestionsListViewModel> XMLQuestionsList = new List<XMLQuestionsListViewModel>();
            XMLExamDetailViewModel XMLExamDetail = new XMLExamDetailViewModel();
            string section_json = null;
            string error_m = null;
            int section_count = 0;
            // Parsing and the LINQ counting run on a thread-pool thread, so a large file does not
            // hold the caller's thread. The awaited task finishes before the tuple is built, so
            // the captured locals are complete when they are read.
            await Task.Run(() =>
            {
                try
                {
                    XmlDocument xml_doc = new XmlDocument();
                    xml_doc.LoadXml(input_xml);
                    // The absolute path matches only when the document element is named exam.
                    // Otherwise the header stays at its defaults, exam_type included, which sends
                    // the topic loop below down the branch that builds no section JSON.
                    var exam_node = xml_doc.DocumentElement.SelectSingleNode("/exam");
                    if (exam_node != null)
                    {
                        // Every attribute here except case_studies and case_studies_questions is
                        // read through .Value without a null check. A missing one throws a
                        // NullReferenceException, which ends the parse through the catch below.
                        XmlAttribute exam_code = exam_node.Attributes["code"];
                        XmlAttribute exam_vendor = exam_node.Attributes["vendor"];
                        XmlAttribute exam_desc = exam_node.Attributes["description"];
                        XmlAttribute exam_version = exam_node.Attributes["version"];
                        XmlAttribute exam_utime = exam_node.Attributes["utime"];
                        XmlAttribute exam_nexamid = exam_node.Attributes["nExamId"];
                        XmlAttribute exam_dbexamid = exam_node.Attributes["dbExamId"];
                        XmlAttribute exam_case_std = exam_node.Attributes["case_studies"];
                        XmlAttribute exam_case_std_q = exam_node.Attributes["case_studies_questions"];
                        XmlAttribute exam_total_q = exam_node.Attributes["total"];
                        XmlAttribute exam_type = exam_node.Attributes["type"];
                        XmlAttribute exam_buy_url = exam_node.Attributes["nExamLink"];
                        XMLExamDetail.exam_code = exam_code.Value;
                        XMLExamDetail.exam_vendor = exam_vendor.Value;
                        XMLExamDetail.exam_desc = exam_desc.Value;
                        XMLExamDetail.exam_version = exam_version.Value;
                        XMLExamDetail.nExamId = exam_nexamid.Value;
                        XMLExamDetail.nExamLink = exam_buy_url.Value;
                        // Convert.ToInt64 and Convert.ToInt32 throw FormatException on text that
                        // is not an integer, which also lands in the catch.
                        XMLExamDetail.dbExamId = Convert.ToInt64(exam_dbexamid.Value);
                        // The case-study counts are optional. When they are absent, the header
                        // keeps its default values for them.
                        if (exam_case_std != null)
                        {
                            XMLExamDetail.case_studies = Convert.ToInt32(exam_case_std.Value);
                        }

                        if (exam_case_std_q != null)
                        {
                            XMLExamDetail.case_studies_q = Convert.ToInt32(exam_case_std_q.Value);
                        }
                        XMLExamDetail.exam_total_questions = Convert.ToInt32(exam_total_q.Value);
                        XMLExamDetail.exam_type = Convert.ToInt32(exam_type.Value);
                    }

                    // question_id is the 1-based position in document order, not the nQuestionNum
                    // attribute. The third question node gets id 3 whatever its attributes say.
                    XmlNodeList question_list = xml_doc.DocumentElement.SelectNodes("/exam/question");
                    int count = 1;
                    foreach (XmlNode question_node in question_list)
                    {
                        XMLQuestionsListViewModel question = new XMLQuestionsListViewModel();
                        XmlAttribute question_type = question_node.Attributes["type"];
                        XmlAttribute question_status = question_node.Attributes["status"];
                        XmlAttribute question_unique_id = question_node.Attributes["nQuestionId"];
                        XmlAttribute question_num = question_node.Attributes["nQuestionNum"];
                        // nTopicId is optional here. A question without it still counts toward the
                        // exam-wide totals, but it matches no topic in the per-section counts
                        // because its topic id is left unset.
                        if (question_node.Attributes["nTopicId"] != null)
                        {
                            XmlAttribute question_topic_uid = question_node.Attributes["nTopicId"];
                            question.question_topic_unique_id = question_topic_uid.Value;
                        }
                        question.question_type = Convert.ToInt32(question_type.Value);
                        question.question_status = question_status.Value;
                        question.question_unique_id = question_unique_id.Value;
                        question.question_id = count;
                        XMLQuestionsList.Add(question);
                        count++;
                    }

                    // Type codes 1 to 6 are tallied into the six totals named by the JSON keys
                    // below: single, multiple, drag-and-drop, hotspot, fill-in-the-blanks and
                    // simulation. Any other type code is counted nowhere. For question types [1,
                    // 1, 2, 6] the totals come out as 2, 1, 0, 0, 0, 1.
                    int total_sq_rs = 0;
                    int total_mq_rs = 0;
                    int total_dq_rs = 0;
                    int total_hq_rs = 0;
                    int total_fq_rs = 0;
                    int total_sim_rs = 0;
                    // With no question nodes every total stays 0, and the JSON still carries all
                    // six keys with zero values.
                    if (XMLQuestionsList.Count > 0)
                    {
                        total_sq_rs = XMLQuestionsList.Count(p => p.question_type == 1);
                        total_mq_rs = XMLQuestionsList.Count(p => p.question_type == 2);
                        total_dq_rs = XMLQuestionsList.Count(p => p.question_type == 3);
                        total_hq_rs = XMLQuestionsList.Count(p => p.question_type == 4);
                        total_fq_rs = XMLQuestionsList.Count(p => p.question_type == 5);
                        total_sim_rs = XMLQuestionsList.Count(p => p.question_type == 6);
                    }


                    // Each topic node becomes a section. Which branch runs decides whether a
                    // per-section summary is produced at all.
                    XmlNodeList topic_list = xml_doc.DocumentElement.SelectNodes("/exam/topic");
                    if (topic_list.Count > 0)
                    {
                        List<XMLSectionViewModel> XMLSectionsList = new List<XMLSectionViewModel>();
                        foreach (XmlNode topic_node in topic_list)
                        {
                            XmlAttribute topic_unique_id = topic_node.Attributes["nTopicId"];
                            XMLSectionViewModel _XMLSection = new XMLSectionViewModel();
                            XmlAttribute topic_id = topic_node.Attributes["nTopicNum"];
                            XmlAttribute topic_name = topic_node.Attributes["sDescription"];
                            string topic_overview = null;
                            // InnerText concatenates all the text under the topic node, so any
                            // text between its tags becomes the section overview.
                            topic_overview = topic_node.InnerText;
                            _XMLSection.section_id = topic_id.Value;
                            _XMLSection.section_text = topic_name.Value;
                            _XMLSection.section_unique_id = topic_unique_id.Value;
                            // Only type 1 exams read sTotalQuestions, and for them it is required
                            // on every topic. Other types leave section_total_q at its default.
                            if (XMLExamDetail.exam_type == 1)
                            {
                                XmlAttribute total_tq = topic_node.Attributes["sTotalQuestions"];
                                _XMLSection.section_total_q = Convert.ToInt32(total_tq.Value);
                            }
                            if (topic_overview != null)
                            {
                                _XMLSection.section_overview = topic_overview;
                            }

                            int total_sq = 0;
                            int total_mq = 0;
                            int total_dq = 0;
                            int total_hq = 0;
                            int total_fq = 0;
                            int total_sim = 0;
                            if (XMLQuestionsList.Count > 0)
                            {
                                // Per-section counts match on both the type code and the nTopicId
                                // string, compared exactly. If topic "A" owns questions of types
                                // 1, 1 and 4, it gets single 2, hotspot 1 and zero everywhere
                                // else.
                                total_sq = XMLQuestionsList.Count(p => p.question_type == 1 && p.question_topic_unique_id == topic_unique_id.Value);
                                total_mq = XMLQuestionsList.Count(p => p.question_type == 2 && p.question_topic_unique_id == topic_unique_id.Value);
                                total_dq = XMLQuestionsList.Count(p => p.question_type == 3 && p.question_topic_unique_id == topic_unique_id.Value);
                                total_hq = XMLQuestionsList.Count(p => p.question_type == 4 && p.question_topic_unique_id == topic_unique_id.Value);
                                total_fq = XMLQuestionsList.Count(p => p.question_type == 5 && p.question_topic_unique_id == topic_unique_id.Value);
                                total_sim = XMLQuestionsList.Count(p => p.question_type == 6 && p.question_topic_unique_id == topic_unique_id.Value);
                            }
                            _XMLSection.section_total_single_q = total_sq;
                            _XMLSection.section_total_multiple_q = total_mq;
                            _XMLSection.section_total_dragdrop_q = total_dq;
                            _XMLSection.section_total_hotspot_q = total_hq;
                            _XMLSection.section_total_fillblanks_q = total_fq;
                            _XMLSection.section_total_simulation_q = total_sim;

                            XMLSectionsList.Add(_XMLSection);
                            // The JSON is rebuilt after each section is added, so after the last
                            // topic it holds every section and the earlier builds are overwritten.
                            // For exam types other than 1 nothing is built here, so section_json
                            // stays null and the count stays 0.
                            if (XMLExamDetail.exam_type == 1)
                            {
                                if (XMLSectionsList.Count > 0)
                                {
                                    // Exam-wide totals sit at the top level. Each section becomes
                                    // an object with sec_u_id, sec_name, sec_total_q and six
                                    // per-type counts. The fill-in key is sec_total_fillblank_q
                                    // per section but total_fillblanks_q at the top level.
                                    // GetOldExamFilesAsync looks for the total_single_q key in
                                    // this string.
                                    JObject main_data = new JObject(new JProperty("total_single_q", total_sq_rs), new JProperty("total_multiple_q", total_mq_rs), new JProperty("total_dragdrop_q", total_dq_rs), new JProperty("total_hotspot_q", total_hq_rs), new JProperty("total_fillblanks_q", total_fq_rs), new JProperty("total_simulation_q", total_sim_rs), new JProperty("sections", new JArray(XMLSectionsList.Select(p => new JObject(new JProperty("sec_u_id", p.section_unique_id), new JProperty("sec_name", p.section_text), new JProperty("sec_total_q", p.section_total_q), new JProperty("sec_total_single_q", p.section_total_single_q), new JProperty("sec_total_multiple_q", p.section_total_multiple_q), new JProperty("sec_total_dragdrop_q", p.section_total_dragdrop_q), new JProperty("sec_total_hotspot_q", p.section_total_hotspot_q), new JProperty("sec_total_fillblank_q", p.section_total_fillblanks_q), new JProperty("sec_total_simulation_q", p.section_total_simulation_q))))));
                                    section_json = main_data.ToString();
                                    // The returned count is the number of topic nodes, which
                                    // equals the number of sections in the JSON after the final
                                    // pass.
                                    section_count = topic_list.Count;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without topics the summary has only the six exam-wide totals and no
                        // sections key, and the returned count stays 0.
                        JObject main_data = new JObject(new JProperty("total_single_q", total_sq_rs), new JProperty("total_multiple_q", total_mq_rs), new JProperty("total_dragdrop_q", total_dq_rs), new JProperty("total_hotspot_q", total_hq_rs), new JProperty("total_fillblanks_q", total_fq_rs), new JProperty("total_simulation_q", total_sim_rs));
                        section_json = main_data.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is kept. A caller that sees a non-null third item must
                    // treat the other items as partial.
                    error_m = ex.Message;
                }

            });
            
            // Items come in the order count, header, error, JSON, the same shape the synchronous
            // ParseExamXml returns.
            return Tuple.Create(section_count, XMLExamDetail, error_m, section_json);
        }

        /// <summary>
        /// Synchronous form of ParseExamXmlAsync with the same steps, inputs and tuple, run on the
        /// caller's thread. A change to the parsing rules or JSON keys in one should be mirrored in
        /// the other, so both give the same summary for the same file.
        /// </summary>
        public Tuple<int, XMLExamDetailViewModel, string, String> ParseExamXml(string input_xml)
        {
            List<XMLQuestionsListViewModel> questions = new List<XMLQuestionsListViewModel>();
            XMLExamDetailViewModel exam_detail = new XMLExamDetailViewModel();
            string section_json = null;
            string error_m = null;
            int section_count = 0;
            try
            {
                XmlDocument xml_doc = new XmlDocument();
                xml_doc.LoadXml(input_xml);
                // As in the async form, a document element other than exam leaves the header at
                // its defaults and exam_type at 0.
                XmlNode exam_node = xml_doc.DocumentElement.SelectSingleNode("/exam");
                if (exam_node != null)
                {
                    // Required and optional attributes match ParseExamXmlAsync. A missing required
                    // one throws into the catch at the end, leaving exam_detail partly filled.
                    XmlAttribute exam_code = exam_node.Attributes["code"];
                    XmlAttribute exam_vendor = exam_node.Attributes["vendor"];
                    XmlAttribute exam_desc = exam_node.Attributes["description"];
                    XmlAttribute exam_version = exam_node.Attributes["version"];
                    XmlAttribute exam_utime = exam_node.Attributes["utime"];
                    XmlAttribute exam_nexamid = exam_node.Attributes["nExamId"];
                    XmlAttribute exam_dbexamid = exam_node.Attributes["dbExamId"];
                    XmlAttribute exam_case_std = exam_node.Attributes["case_studies"];
                    XmlAttribute exam_case_std_q = exam_node.Attributes["case_studies_questions"];
                    XmlAttribute exam_total_q = exam_node.Attributes["total"];
                    XmlAttribute exam_type = exam_node.Attributes["type"];
                    XmlAttribute exam_buy_url = exam_node.Attributes["nExamLink"];
                    exam_detail.exam_code = exam_code.Value;
                    exam_detail.exam_vendor = exam_vendor.Value;
                    exam_detail.exam_desc = exam_desc.Value;
                    exam_detail.exam_version = exam_version.Value;
                    exam_detail.nExamId = exam_nexamid.Value;
                    exam_detail.nExamLink = exam_buy_url.Value;
                    exam_detail.dbExamId = Convert.ToInt64(exam_dbexamid.Value);
                    if (exam_case_std != null)
                    {
                        exam_detail.case_studies = Convert.ToInt32(exam_case_std.Value);
                    }
                    if (exam_case_std_q != null)
                    {
                        exam_detail.case_studies_q = Convert.ToInt32(exam_case_std_q.Value);
                    }
                    exam_detail.exam_total_questions = Convert.ToInt32(exam_total_q.Value);
                    exam_detail.exam_type = Convert.ToInt32(exam_type.Value);
                }

                // Numbers questions 1, 2, 3 in document order. nTopicId stays optional, and a
                // question without it belongs to no section.
                int number = 1;
                foreach (XmlNode question_node in xml_doc.DocumentElement.SelectNodes("/exam/question"))
                {
                    XMLQuestionsListViewModel question = new XMLQuestionsListViewModel();
                    XmlAttribute question_type = question_node.Attributes["type"];
                    XmlAttribute question_status = question_node.Attributes["status"];
                    XmlAttribute question_unique_id = question_node.Attributes["nQuestionId"];
                    XmlAttribute question_num = question_node.Attributes["nQuestionNum"];
                    if (question_node.Attributes["nTopicId"] != null)
                    {
                        question.question_topic_unique_id = question_node.Attributes["nTopicId"].Value;
                    }
                    question.question_type = Convert.ToInt32(question_type.Value);
                    question.question_status = question_status.Value;
                    question.question_unique_id = question_unique_id.Value;
                    question.question_id = number;
                    questions.Add(question);
                    number++;
                }

                // Exam-wide counts per type code 1 to 6. An empty question list leaves all six at
                // 0.
                int all_single = 0;
                int all_multiple = 0;
                int all_dragdrop = 0;
                int all_hotspot = 0;
                int all_fillblanks = 0;
                int all_simulation = 0;
                if (questions.Count > 0)
                {
                    all_single = questions.Count(p => p.question_type == 1);
                    all_multiple = questions.Count(p => p.question_type == 2);
                    all_dragdrop = questions.Count(p => p.question_type == 3);
                    all_hotspot = questions.Count(p => p.question_type == 4);
                    all_fillblanks = questions.Count(p => p.question_type == 5);
                    all_simulation = questions.Count(p => p.question_type == 6);
                }

                // When topics are present, each becomes a section whose per-type counts are scoped
                // to its nTopicId.
                XmlNodeList topic_list = xml_doc.DocumentElement.SelectNodes("/exam/topic");
                if (topic_list.Count > 0)
                {
                    List<XMLSectionViewModel> sections = new List<XMLSectionViewModel>();
                    foreach (XmlNode topic_node in topic_list)
                    {
                        XMLSectionViewModel section = new XMLSectionViewModel();
                        XmlAttribute topic_unique_id = topic_node.Attributes["nTopicId"];
                        XmlAttribute topic_id = topic_node.Attributes["nTopicNum"];
                        XmlAttribute topic_name = topic_node.Attributes["sDescription"];
                        string topic_overview = topic_node.InnerText;
                        section.section_id = topic_id.Value;
                        section.section_text = topic_name.Value;
                        section.section_unique_id = topic_unique_id.Value;
                        if (exam_detail.exam_type == 1)
                        {
                            // Type 1 exams require sTotalQuestions on every topic. A missing one
                            // throws into the catch and leaves section_json null.
                            section.section_total_q = Convert.ToInt32(topic_node.Attributes["sTotalQuestions"].Value);
                        }
                        if (topic_overview != null)
                        {
                            section.section_overview = topic_overview;
                        }

                        int sec_single = 0;
                        int sec_multiple = 0;
                        int sec_dragdrop = 0;
                        int sec_hotspot = 0;
                        int sec_fillblanks = 0;
                        int sec_simulation = 0;
                        if (questions.Count > 0)
                        {
                            // The topic match is an exact string comparison of nTopicId. A
                            // question without that attribute counts in no section.
                            sec_single = questions.Count(p => p.question_type == 1 && p.question_topic_unique_id == topic_unique_id.Value);
                            sec_multiple = questions.Count(p => p.question_type == 2 && p.question_topic_unique_id == topic_unique_id.Value);
                            sec_dragdrop = questions.Count(p => p.question_type == 3 && p.question_topic_unique_id == topic_unique_id.Value);
                            sec_hotspot = questions.Count(p => p.question_type == 4 && p.question_topic_unique_id == topic_unique_id.Value);
                            sec_fillblanks = questions.Count(p => p.question_type == 5 && p.question_topic_unique_id == topic_unique_id.Value);
                            sec_simulation = questions.Count(p => p.question_type == 6 && p.question_topic_unique_id == topic_unique_id.Value);
                        }
                        section.section_total_single_q = sec_single;
                        section.section_total_multiple_q = sec_multiple;
                        section.section_total_dragdrop_q = sec_dragdrop;
                        section.section_total_hotspot_q = sec_hotspot;
                        section.section_total_fillblanks_q = sec_fillblanks;
                        section.section_total_simulation_q = sec_simulation;
                        sections.Add(section);

                        // Rebuilt on every pass so that the final string lists all sections.
                        // sections.Count is at least 1 here because a section was just added.
                        // Exams of other types get no JSON when they have topics.
                        if (exam_detail.exam_type == 1 && sections.Count > 0)
                        {
                            section_json = new JObject(
                                new JProperty("total_single_q", all_single),
                                new JProperty("total_multiple_q", all_multiple),
                                new JProperty("total_dragdrop_q", all_dragdrop),
                                new JProperty("total_hotspot_q", all_hotspot),
                                new JProperty("total_fillblanks_q", all_fillblanks),
                                new JProperty("total_simulation_q", all_simulation),
                                new JProperty("sections", new JArray(sections.Select(p => new JObject(
                                    new JProperty("sec_u_id", p.section_unique_id),
                                    new JProperty("sec_name", p.section_text),
                                    new JProperty("sec_total_q", p.section_total_q),
                                    new JProperty("sec_total_single_q", p.section_total_single_q),
                                    new JProperty("sec_total_multiple_q", p.section_total_multiple_q),
                                    new JProperty("sec_total_dragdrop_q", p.section_total_dragdrop_q),
                                    new JProperty("sec_total_hotspot_q", p.section_total_hotspot_q),
                                    new JProperty("sec_total_fillblank_q", p.section_total_fillblanks_q),
                                    new JProperty("sec_total_simulation_q", p.section_total_simulation_q)))))).ToString();
                            // Set together with the JSON, so the count is 0 whenever no JSON with
                            // sections was built.
                            section_count = topic_list.Count;
                        }
                    }
                }
                else
                {
                    // Files without topics still get a summary, with the six totals and no
                    // sections array.
                    section_json = new JObject(
                        new JProperty("total_single_q", all_single),
                        new JProperty("total_multiple_q", all_multiple),
                        new JProperty("total_dragdrop_q", all_dragdrop),
                        new JProperty("total_hotspot_q", all_hotspot),
                        new JProperty("total_fillblanks_q", all_fillblanks),
                        new JProperty("total_simulation_q", all_simulation)).ToString();
                }
            }
            catch (Exception ex)
            {
                // Parse errors are reported by message only. exam_detail and the count may be
                // partly set.
                error_m = ex.Message;
            }
            return Tuple.Create(section_count, exam_detail, error_m, section_json);
        }

        /// <summary>
        /// Builds the question list for a practice session from an exam file and its stored row.
        /// The XML is parsed in Task.Run and checked against exam_file_detail; type 1 files are
        /// also checked against the decrypted activation record. The session settings then pick
        /// which questions are returned and in what order. The fourth item is null on success, an
        /// exception message on a parse error, or "Error:file_forgery" when a check failed.
        /// </summary>
        public async Task<Tuple<List<XMLQuestionsListViewModel>, List<XMLSectionViewModel>, XMLExamDetailViewModel, String>> LoadExamFileAsync(string input_xml, SessionExamViewModel session_detail, ExamFileViewModel exam_file_detail)
        {
            List<XMLQuestionsListViewModel> XMLQuestionsList = new List<XMLQuestionsListViewModel>();
            List<XMLSectionViewModel> XMLSectionsList = new List<XMLSectionViewModel>();
            XMLExamDetailViewModel XMLExamDetail = new XMLExamDetailViewModel();
            // DatalayerClass supplies DecryptString and EncryptString for the stored activation
            // record.
            DatalayerClass Dlc = new DatalayerClass();
            // While this stays 0 the session selection at the end runs. Any failed check sets it
            // to 1, and the method then returns the forgery error instead.
            int forgery_err = 0;
            string error_m = null;
            await Task.Run(() =>
            {
                try
                {
                    XmlDocument xml_doc = new XmlDocument();
                    xml_doc.LoadXml(input_xml);
                    var exam_node = xml_doc.DocumentElement.SelectSingleNode("/exam");
                    if (exam_node != null)
                    {
                        // Reads the same header attributes as the import parsers except nExamLink,
                        // which is not read here.
                        XmlAttribute exam_code = exam_node.Attributes["code"];
                        XmlAttribute exam_vendor = exam_node.Attributes["vendor"];
                        XmlAttribute exam_desc = exam_node.Attributes["description"];
                        XmlAttribute exam_version = exam_node.Attributes["version"];
                        XmlAttribute exam_utime = exam_node.Attributes["utime"];
                        XmlAttribute exam_nexamid = exam_node.Attributes["nExamId"];
                        XmlAttribute exam_dbexamid = exam_node.Attributes["dbExamId"];
                        XmlAttribute exam_case_std = exam_node.Attributes["case_studies"];
                        XmlAttribute exam_case_std_q = exam_node.Attributes["case_studies_questions"];
                        XmlAttribute exam_total_q = exam_node.Attributes["total"];
                        XmlAttribute exam_type = exam_node.Attributes["type"];
                        XMLExamDetail.exam_code = exam_code.Value;
                        XMLExamDetail.exam_vendor = exam_vendor.Value;
                        XMLExamDetail.exam_desc = exam_desc.Value;
                        XMLExamDetail.exam_version = exam_version.Value;
                        XMLExamDetail.nExamId = exam_nexamid.Value;
                        XMLExamDetail.dbExamId = Convert.ToInt64(exam_dbexamid.Value);
                        if (exam_case_std != null)
                        {
                            XMLExamDetail.case_studies = Convert.ToInt32(exam_case_std.Value);
                        }

                        if (exam_case_std_q != null)
                        {
                            XMLExamDetail.case_studies_q = Convert.ToInt32(exam_case_std_q.Value);
                        }
                        XMLExamDetail.exam_total_questions = Convert.ToInt32(exam_total_q.Value);
                        XMLExamDetail.exam_type = Convert.ToInt32(exam_type.Value);
                    }

                    // The file's own type and dbExamId must equal file_type and file_exam_id on
                    // the stored row. A file of another exam or another type fails here, before
                    // any question is parsed.
                    if (XMLExamDetail.exam_type == exam_file_detail.file_type && XMLExamDetail.dbExamId == exam_file_detail.file_exam_id)
                    {
                        // Only type 1 files carry an activation record to check. Other types go
                        // straight to parsing.
                        if (XMLExamDetail.exam_type == 1)
                        {
                            string decrypted_k = null;
                            string encrypted_txt = null;
                            string key_cur_date = null;
                            string acc_email_cur = null;
                            string purchase_k_cur = null;
                            string dbexamid_cur = null;
                            // file_activation_key_r holds the encrypted record. The split below
                            // reads what DecryptString returns, and the literal "error" return
                            // takes the other branch.
                            decrypted_k = exam_file_detail.file_activation_key_r;
                            encrypted_txt = Dlc.DecryptString(decrypted_k);
                            if (encrypted_txt != "error")
                            {
                                // The decrypted record holds four fields separated by '|', taken
                                // by position as key_cur_date, acc_email_cur, purchase_k_cur and
                                // dbexamid_cur. Fewer than four fields make the indexing throw
                                // into the catch.
                                string[] data_sp = encrypted_txt.Split('|');
                                key_cur_date = data_sp[0];
                                acc_email_cur = data_sp[1];
                                purchase_k_cur = data_sp[2];
                                dbexamid_cur = data_sp[3];
                            }
                            else
                            {
                                string[] data_sp = encrypted_txt.Split('|');
                                key_cur_date = data_sp[0];
                                acc_email_cur = data_sp[1];
                                purchase_k_cur = data_sp[2];
                                dbexamid_cur = data_sp[3];
                                string data_tmp = null;
                                data_tmp = data_tmp + key_cur_date + "|";
                                data_tmp = data_tmp + acc_email_cur + "|";
                                data_tmp = data_tmp + purchase_k_cur + "|";
                                data_tmp = data_tmp + dbexamid_cur;
                                string data_tmp_enc = Dlc.EncryptString(data_tmp);
                                using (var Db = new MyDBContext())
                                {
                                    var file_q = Db.ExamFile.Where(p => p.file_id == exam_file_detail.file_id).SingleOrDefault();
                                    file_q.file_activation_key_r = data_tmp_enc;
                                    Db.SaveChanges();
                                }
                            }
                            // The fourth field must parse as a long equal to the file's dbExamId.
                            // Text that is not a number throws into the catch instead of setting
                            // the forgery flag.
                            if (Convert.ToInt64(dbexamid_cur) == XMLExamDetail.dbExamId)
                            {
                                // The third field must equal the row's file_activation_key and the
                                // second its file_purchase_key, both exact string matches. Only
                                // then are sections and questions parsed.
                                if (exam_file_detail.file_activation_key == purchase_k_cur && exam_file_detail.file_purchase_key == acc_email_cur)
                                {
                                    forgery_err = 0;
                                    // Sections here carry the id, name, unique id and overview,
                                    // but no per-type counts.
                                    var topic_list = xml_doc.DocumentElement.SelectNodes("/exam/topic");
                                    if (topic_list.Count > 0)
                                    {
                                        foreach (XmlNode topic_node in topic_list)
                                        {
                                            XmlAttribute topic_unique_id = topic_node.Attributes["nTopicId"];
                                            XMLSectionViewModel _XMLSection = new XMLSectionViewModel();
                                            XmlAttribute topic_id = topic_node.Attributes["nTopicNum"];
                                            XmlAttribute topic_name = topic_node.Attributes["sDescription"];
                                            string topic_overview = null;
                                            topic_overview = topic_node.InnerText;
                                            _XMLSection.section_id = topic_id.Value;
                                            _XMLSection.section_text = topic_name.Value;
                                            _XMLSection.section_unique_id = topic_unique_id.Value;
                                            if (topic_overview != null)
                                            {
                                                _XMLSection.section_overview = topic_overview;
                                            }
                                            XMLSectionsList.Add(_XMLSection);
                                        }
                                    }
                                    // Each question node must have type, status, nQuestionId and
                                    // nTopicId attributes and qcontent, map and explanation
                                    // children. A missing one throws on .Value or .InnerText, and
                                    // the catch ends the parse with only the questions read so
                                    // far.
                                    XmlNodeList question_list = xml_doc.DocumentElement.SelectNodes("/exam/question");
                                    int count = 1;
                                    foreach (XmlNode question_node in question_list)
                                    {
                                        XMLQuestionsListViewModel _XMLQuestionsList = new XMLQuestionsListViewModel();
                                        XmlAttribute question_type = question_node.Attributes["type"];
                                        XmlAttribute question_status = question_node.Attributes["status"];
                                        XmlAttribute question_unique_id = question_node.Attributes["nQuestionId"];
                                        XmlAttribute question_num = question_node.Attributes["nQuestionNum"];
                                        XmlAttribute question_topic_uid = question_node.Attributes["nTopicId"];
                                        XmlNode question_data = question_node.SelectSingleNode("qcontent");
                                        XmlNode question_map_node = question_node.SelectSingleNode("map");
                                        XmlNode question_explaination = question_node.SelectSingleNode("explanation");
                                        XmlNodeList answer_list = question_node.SelectNodes("answer");
                                        _XMLQuestionsList.question_type = Convert.ToInt32(question_type.Value);
                                        _XMLQuestionsList.question_status = question_status.Value;
                                        _XMLQuestionsList.question_unique_id = question_unique_id.Value;
                                        _XMLQuestionsList.question_id = count;
                                        _XMLQuestionsList.question_topic_unique_id = question_topic_uid.Value;
                                        _XMLQuestionsList.question_answered = false;
                                        // question_html and question_html_temp both start with the
                                        // qcontent text.
                                        _XMLQuestionsList.question_html = question_data.InnerText;
                                        _XMLQuestionsList.question_html_temp = question_data.InnerText;
                                        _XMLQuestionsList.question_map = question_map_node.InnerText;
                                        _XMLQuestionsList.question_explaination = question_explaination.InnerText;
                                        // In sessions of type 3 every question starts marked as
                                        // answered correctly. In every other session type it
                                        // starts as not correct.
                                        if (session_detail.session_type == 3)
                                        {
                                            _XMLQuestionsList.question_user_answer_correct = true;
                                        }
                                        else
                                        {
                                            _XMLQuestionsList.question_user_answer_correct = false;
                                        }

                                        // Answers keep file order. Each needs a numeric correct
                                        // attribute and an nAnswerId, and its inner text becomes
                                        // answer_html.
                                        List<XMLAnswerViewModel> _ans = new List<XMLAnswerViewModel>();
                                        foreach (XmlNode answer_node in answer_list)
                                        {
                                            string answer_data = null;
                                            XmlAttribute answer_correct = answer_node.Attributes["correct"];
                                            XmlAttribute answer_unique_id = answer_node.Attributes["nAnswerId"];
                                            answer_data = answer_node.InnerText;
                                            XMLAnswerViewModel _ViewModelAnswer = new XMLAnswerViewModel();
                                            _ViewModelAnswer.answer_correct = Convert.ToInt32(answer_correct.Value);
                                            _ViewModelAnswer.answer_unique_id = answer_unique_id.Value;
                                            _ViewModelAnswer.answer_html = answer_data;
                                            _ans.Add(_ViewModelAnswer);
                                        }
                                        // A question with no answer nodes never has XMLAnswer
                                        // assigned.
                                        if (_ans.Count > 0)
                                        {
                                            // Options are shuffled only when the session asks for
                                            // it and the question is of type 1 or 2. All other
                                            // types keep file order.
                                            if (session_detail.session_shuffle_options == 1)
                                            {
                                                if (_XMLQuestionsList.question_type == 1 || _XMLQuestionsList.question_type == 2)
                                                {
                                                    // The Count check above guarantees a first answer
                                                    // exists. If its text contains "Option A", the whole
                                                    // set keeps file order, so lettered option texts
                                                    // stay in sequence.
                                                    if (!_ans.Select(p => p.answer_html).FirstOrDefault().Contains("Option A"))
                                                    {
                                                        _ans.Shuffle();
                                                        _XMLQuestionsList.XMLAnswer = _ans;
                                                        _XMLQuestionsList.XMLAnswer = _ans;
                                                        // answer_id is the 1-based display position after
                                                        // any shuffle. If answers are shuffled to C, A, B,
                                                        // then C gets 1, A gets 2 and B gets 3.
                                                        int ans_count = 1;
                                                        foreach (var item in _XMLQuestionsList.XMLAnswer)
                                                        {
                                                            item.answer_id = ans_count;
                                                            ans_count++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        _XMLQuestionsList.XMLAnswer = _ans;
                                                        _XMLQuestionsList.XMLAnswer = _ans;
                                                        int ans_count = 1;
                                                        foreach (var item in _XMLQuestionsList.XMLAnswer)
                                                        {
                                                            item.answer_id = ans_count;
                                                            ans_count++;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    _XMLQuestionsList.XMLAnswer = _ans;
                                                    _XMLQuestionsList.XMLAnswer = _ans;
                                                    int ans_count = 1;
                                                    foreach (var item in _XMLQuestionsList.XMLAnswer)
                                                    {
                                                        item.answer_id = ans_count;
                                                        ans_count++;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                _XMLQuestionsList.XMLAnswer = _ans;
                                                int ans_count = 1;
                                                foreach (var item in _XMLQuestionsList.XMLAnswer)
                                                {
                                                    item.answer_id = ans_count;
                                                    ans_count++;
                                                }   
                                            }
                                        }
                                        XMLQuestionsList.Add(_XMLQuestionsList);
                                        count++;
                                    }
                                    // The header total is replaced by the count actually parsed,
                                    // so a total attribute that disagrees with the question nodes
                                    // has no effect on the session.
                                    XMLExamDetail.exam_total_questions = XMLQuestionsList.Count;
                                }
                                else
                                {
                                    // Record fields that do not match the stored row block the
                                    // session in the same way as a wrong exam id.
                                    forgery_err = 1;
                                }
                            }
                            else
                            {
                                // A record whose exam id differs from the file's dbExamId is
                                // treated as a forgery.
                                forgery_err = 1;
                            } 
                        }
                        else
                        {
                            // Files of other types are parsed in the same way, with no activation
                            // check.
                            forgery_err = 0;
                            var topic_list = xml_doc.DocumentElement.SelectNodes("/exam/topic");
                            if (topic_list.Count > 0)
                            {
                                foreach (XmlNode topic_node in topic_list)
                                {
                                    XmlAttribute topic_unique_id = topic_node.Attributes["nTopicId"];
                                    XMLSectionViewModel _XMLSection = new XMLSectionViewModel();
                                    XmlAttribute topic_id = topic_node.Attributes["nTopicNum"];
                                    XmlAttribute topic_name = topic_node.Attributes["sDescription"];
                                    string topic_overview = null;
                                    topic_overview = topic_node.InnerText;
                                    _XMLSection.section_id = topic_id.Value;
                                    _XMLSection.section_text = topic_name.Value;
                                    _XMLSection.section_unique_id = topic_unique_id.Value;
                                    if (topic_overview != null)
                                    {
                                        _XMLSection.section_overview = topic_overview;
                                    }
                                    XMLSectionsList.Add(_XMLSection);
                                }
                            }
                            // Per-question requirements are the same as on the activation path.
                            // The answer handling below places answers in XMLAnswer without
                            // numbering them.
                            XmlNodeList question_list = xml_doc.DocumentElement.SelectNodes("/exam/question");
                            
                            {
                                int count = 1;
                                foreach (XmlNode question_node in question_list)
                                {
                                    XMLQuestionsListViewModel _XMLQuestionsList = new XMLQuestionsListViewModel();
                                    XmlAttribute question_type = question_node.Attributes["type"];
                                    XmlAttribute question_status = question_node.Attributes["status"];
                                    XmlAttribute question_unique_id = question_node.Attributes["nQuestionId"];
                                    XmlAttribute question_num = question_node.Attributes["nQuestionNum"];
                                    XmlAttribute question_topic_uid = question_node.Attributes["nTopicId"];
                                    XmlNode question_data = question_node.SelectSingleNode("qcontent");
                                    XmlNode question_map_node = question_node.SelectSingleNode("map");
                                    XmlNode question_explaination = question_node.SelectSingleNode("explanation");
                                    XmlNodeList answer_list = question_node.SelectNodes("answer");
                                    _XMLQuestionsList.question_type = Convert.ToInt32(question_type.Value);
                                    _XMLQuestionsList.question_status = question_status.Value;
                                    _XMLQuestionsList.question_unique_id = question_unique_id.Value;
                                    _XMLQuestionsList.question_id = count;
                                    _XMLQuestionsList.question_topic_unique_id = question_topic_uid.Value;
                                    _XMLQuestionsList.question_html = question_data.InnerText;
                                    _XMLQuestionsList.question_html_temp = question_data.InnerText;
                                    _XMLQuestionsList.question_map = question_map_node.InnerText;
                                    _XMLQuestionsList.question_explaination = question_explaination.InnerText;
                                    // The same starting rule applies: type 3 sessions begin with
                                    // every question marked correct.
                                    if (session_detail.session_type == 3)
                                    {
                                        _XMLQuestionsList.question_user_answer_correct = true;
                                    }
                                    else
                                    {
                                        _XMLQuestionsList.question_user_answer_correct = false;
                                    }
                                    List<XMLAnswerViewModel> _ans = new List<XMLAnswerViewModel>();
                                    foreach (XmlNode answer_node in answer_list)
                                    {
                                        string answer_data = null;
                                        XmlAttribute answer_correct = answer_node.Attributes["correct"];
                                        XmlAttribute answer_unique_id = answer_node.Attributes["nAnswerId"];
                                        answer_data = answer_node.InnerText;
                                        XMLAnswerViewModel _ViewModelAnswer = new XMLAnswerViewModel();
                                        _ViewModelAnswer.answer_correct = Convert.ToInt32(answer_correct.Value);
                                        _ViewModelAnswer.answer_unique_id = answer_unique_id.Value;
                                        _ViewModelAnswer.answer_html = answer_data;
                                        _ans.Add(_ViewModelAnswer);
                                    }
                                    if (_ans.Count > 0)
                                    {
                                        if (session_detail.session_shuffle_options == 1)
                                        {
                                            // The shuffle rule matches the activation path: types
                                            // 1 and 2 only, and never when the first answer
                                            // contains "Option A".
                                            if (_XMLQuestionsList.question_type == 1 || _XMLQuestionsList.question_type == 2)
                                            {
                                                if (!_ans.Select(p => p.answer_html).FirstOrDefault().Contains("Option A"))
                                                {
                                                    _ans.Shuffle();
                                                    _XMLQuestionsList.XMLAnswer = _ans;
                                                }
                                                else
                                                {
                                                    _XMLQuestionsList.XMLAnswer = _ans;
                                                }
                                            }
                                            else
                                            {
                                                _XMLQuestionsList.XMLAnswer = _ans;
                                            }
                                        }
                                        else
                                        {
                                            _XMLQuestionsList.XMLAnswer = _ans;
                                        }
                                    }
                                    XMLQuestionsList.Add(_XMLQuestionsList);
                                    count++;
                                }
                                // As above, the parsed count replaces the file's total attribute.
                                XMLExamDetail.exam_total_questions = XMLQuestionsList.Count;
                            }
                        }
                    }
                    else
                    {
                        // Reached when the file's type or exam id differs from the stored row.
                        forgery_err = 1;
                    }
                }
                catch (Exception ex)
                {
                    // A parse error leaves forgery_err at its last value. When that is 0, the
                    // selection below still runs over the questions parsed before the failure, and
                    // error_m travels along in the result.
                    error_m = ex.Message;
                }
            });
            // Selection modes are checked in order: chosen sections come first, then a range, then
            // a take count with optional shuffle. Every path that builds a new list renumbers
            // question_id from 1, so the session sees a sequence without gaps.
            if (forgery_err == 0)
            {
                if (session_detail.session_selected_sections == null)
                {
                    int total_count = XMLQuestionsList.Count();
                    // session_take_questions goes through Convert.ToInt32, so a value that is not
                    // a number throws here, outside the try.
                    int take_count = Convert.ToInt32(session_detail.session_take_questions);
                    if (session_detail.session_range == null)
                    {
                        // When every question is taken, shuffling reorders and renumbers the whole
                        // list. Without shuffle the list is returned in file order with ids 1 to
                        // n.
                        if (total_count == take_count)
                        {
                            if (session_detail.session_shuffle_questions == 1)
                            {
                                // Take(take_count) keeps every item here because the counts are
                                // equal. The loop then writes ids 1 to n in shuffled order.
                                XMLQuestionsList.Shuffle();
                                var XMLQuestionsList_Temp = XMLQuestionsList.Take(take_count).ToList();
                                List<XMLQuestionsListViewModel> _XMLQuestionsList = new List<XMLQuestionsListViewModel>();
                                int count=1;
                                foreach (var item in XMLQuestionsList_Temp)
                                {
                                    item.question_id = count;
                                    _XMLQuestionsList.Add(item);
                                    count++;
                                }
                                return Tuple.Create(_XMLQuestionsList, XMLSectionsList, XMLExamDetail, error_m);
                            }
                            else
                            {
                                return Tuple.Create(XMLQuestionsList, XMLSectionsList, XMLExamDetail, error_m);
                            }
                        }
                        else
                        {
                            // When fewer than all are taken, shuffling picks a random subset. With
                            // 50 questions and a take of 20, the list is shuffled, the first 20
                            // are kept and they are numbered 1 to 20.
                            if (session_detail.session_shuffle_questions == 1)
                            {
                                XMLQuestionsList.Shuffle();

                                var XMLQuestionsList_Temp = XMLQuestionsList.Take(take_count).ToList();
                                List<XMLQuestionsListViewModel> _XMLQuestionsList = new List<XMLQuestionsListViewModel>();
                                int count = 1;
                                foreach (var item in XMLQuestionsList_Temp)
                                {
                                    item.question_id = count;
                                    _XMLQuestionsList.Add(item);
                                    count++;
                                }
                                return Tuple.Create(_XMLQuestionsList, XMLSectionsList, XMLExamDetail, error_m);
                            }
                            // Without shuffle, the first take_count questions by question_id are
                            // kept. Ids already run 1 to n from parsing, so 50 questions with a
                            // take of 20 give ids 1 to 20 unchanged. A take above the total
                            // returns them all.
                            return Tuple.Create(XMLQuestionsList.OrderBy(p => p.question_id).Take(take_count).ToList(), XMLSectionsList, XMLExamDetail, error_m);
                        }
                    }
                    else
                    {
                        // session_range has the form "start|end", both ends inclusive, matched
                        // against the 1-based file positions. Take count and shuffle are ignored
                        // in this mode. The range "11|20" keeps questions 11 to 20 and renumbers
                        // them 1 to 10.
                        string[] range_data = session_detail.session_range.Split('|');
                        int range_str_temp = Convert.ToInt32(range_data[0]);
                        int range_end_temp = Convert.ToInt32(range_data[1]);

                        List<XMLQuestionsListViewModel> _XMLQuestionsList = new List<XMLQuestionsListViewModel>();
                        int count = 1;
                        foreach (var item in XMLQuestionsList)
                        {
                            // Each item is tested before its own id is rewritten, so renumbering
                            // earlier items cannot change which later items fall in the range.
                            if (item.question_id >= range_str_temp && item.question_id <= range_end_temp)
                            {
                                item.question_id = count;
                                _XMLQuestionsList.Add(item);
                                count++;
                            }
                        }
                        return Tuple.Create(_XMLQuestionsList,XMLSectionsList, XMLExamDetail, error_m);
                    }
                }
                else
                {
                    // Section mode ignores the range and the take count. Questions are gathered in
                    // the order the sections were selected and numbered as they are added. With 4
                    // questions in the first selection and 3 in the second, ids run 1 to 7.
                    List<XMLQuestionsListViewModel> selected_questions = new List<XMLQuestionsListViewModel>();
                    int no_count = 1;
                    foreach (SessionSectionsListViewModel section in session_detail.session_selected_sections)
                    {
                        // A sec_unique_id of "1" to "6" selects by question type code instead of
                        // by topic. Selecting "2" gathers every type-2 question from all topics.
                        if (section.sec_unique_id != "1" && section.sec_unique_id != "2" && section.sec_unique_id != "3" && section.sec_unique_id != "4" && section.sec_unique_id != "5" && section.sec_unique_id != "6")
                        {
                            // Topic selection matches nTopicId exactly. ToList takes a snapshot,
                            // so rewriting ids cannot disturb the Where enumeration.
                            foreach (XMLQuestionsListViewModel question in XMLQuestionsList.Where(p => p.question_topic_unique_id == section.sec_unique_id).ToList())
                            {
                                question.question_id = no_count;
                                selected_questions.Add(question);
                                no_count++;
                            }
                        }
                        else
                        {
                            // The id string is parsed back into the type code so it can be
                            // compared with question_type.
                            int selected_type = Convert.ToInt32(section.sec_unique_id);
                            foreach (XMLQuestionsListViewModel question in XMLQuestionsList.Where(p => p.question_type == selected_type).ToList())
                            {
                                question.question_id = no_count;
                                selected_questions.Add(question);
                                no_count++;
                            }
                        }

                    }

                    // With shuffle, the gathered list is reordered and renumbered again, so the
                    // ids follow the new order rather than the gathering order.
                    if (session_detail.session_shuffle_questions == 1)
                    {
                        selected_questions.Shuffle();

                        List<XMLQuestionsListViewModel> _XMLQuestionsList = new List<XMLQuestionsListViewModel>();
                        int count = 1;
                        foreach (var item in selected_questions)
                        {
                            item.question_id = count;
                            _XMLQuestionsList.Add(item);
                            count++;
                        }
                        return Tuple.Create(_XMLQuestionsList, XMLSectionsList, XMLExamDetail, error_m);
                    }
                    // Without shuffle, the ids written by the gathering loop already run 1 to n.
                    return Tuple.Create(selected_questions, XMLSectionsList, XMLExamDetail, error_m);
                }

            }
            else
            {
                // On a failed check this error string replaces any parse message, and the lists
                // hold whatever was parsed before the check failed.
                return Tuple.Create(XMLQuestionsList, XMLSectionsList, XMLExamDetail, "Error:file_forgery");
            }

        }

        /// <summary>
        /// Rebuilds a saved session. It parses every section and question from the XML, then
        /// applies per-question state from session_detail.session_json, which also decides which
        /// questions appear and in what order. Unlike LoadExamFileAsync, no activation or forgery
        /// check runs and answers are never shuffled; order and answer ids come from the saved
        /// JSON.
        /// </summary>
        public async Task<Tuple<List<XMLQuestionsListViewModel>, List<XMLSectionViewModel>, XMLExamDetailViewModel,String>> ParseSessionQuestionsAsync(string input_xml, SessionExamViewModel session_detail)
        {
            List<XMLQuestionsListViewModel> XMLQuestionsList = new List<XMLQuestionsListViewModel>();
            List<XMLSectionViewModel> XMLSectionsList = new List<XMLSectionViewModel>();
            XMLExamDetailViewModel XMLExamDetail = new XMLExamDetailViewModel();
            string error_m = null;
            await Task.Run(() =>
            {
                try
                {
                    XmlDocument xml_doc = new XmlDocument();
                    xml_doc.LoadXml(input_xml);
                    var exam_node = xml_doc.DocumentElement.SelectSingleNode("/exam");
                    if (exam_node != null)
                    {
                        XmlAttribute exam_code = exam_node.Attributes["code"];
                        XmlAttribute exam_vendor = exam_node.Attributes["vendor"];
                        XmlAttribute exam_desc = exam_node.Attributes["description"];
                        XmlAttribute exam_version = exam_node.Attributes["version"];
                        XmlAttribute exam_utime = exam_node.Attributes["utime"];
                        XmlAttribute exam_nexamid = exam_node.Attributes["nExamId"];
                        XmlAttribute exam_dbexamid = exam_node.Attributes["dbExamId"];
                        XmlAttribute exam_case_std = exam_node.Attributes["case_studies"];
                        XmlAttribute exam_case_std_q = exam_node.Attributes["case_studies_questions"];
                        XmlAttribute exam_total_q = exam_node.Attributes["total"];
                        XmlAttribute exam_type = exam_node.Attributes["type"];
                        XMLExamDetail.exam_code = exam_code.Value;
                        XMLExamDetail.exam_vendor = exam_vendor.Value;
                        XMLExamDetail.exam_desc = exam_desc.Value;
                        XMLExamDetail.exam_version = exam_version.Value;
                        XMLExamDetail.nExamId = exam_nexamid.Value;
                        XMLExamDetail.dbExamId = Convert.ToInt64(exam_dbexamid.Value);
                        if (exam_case_std != null)
                        {
                            XMLExamDetail.case_studies = Convert.ToInt32(exam_case_std.Value);
                        }

                        if (exam_case_std_q != null)
                        {
                            XMLExamDetail.case_studies_q = Convert.ToInt32(exam_case_std_q.Value);
                        }
                        XMLExamDetail.exam_total_questions = Convert.ToInt32(exam_total_q.Value);
                        XMLExamDetail.exam_type = Convert.ToInt32(exam_type.Value);
                    }

                    // Sections are parsed as in LoadExamFileAsync, without per-type counts.
                    var topic_list = xml_doc.DocumentElement.SelectNodes("/exam/topic");
                    if (topic_list.Count > 0)
                    {
                        foreach (XmlNode topic_node in topic_list)
                        {
                            XMLSectionViewModel _XMLSection = new XMLSectionViewModel();
                            string topic_overview = null;
                            XmlAttribute topic_unique_id = topic_node.Attributes["nTopicId"];
                            XmlAttribute topic_id = topic_node.Attributes["nTopicNum"];
                            XmlAttribute topic_name = topic_node.Attributes["sDescription"];
                            topic_overview = topic_node.InnerText;
                            _XMLSection.section_id = topic_id.Value;
                            _XMLSection.section_text = topic_name.Value;
                            _XMLSection.section_unique_id = topic_unique_id.Value;
                            if (topic_overview != null)
                            {
                                _XMLSection.section_overview = topic_overview;
                            }
                            XMLSectionsList.Add(_XMLSection);
                        }
                    }

                    XmlNodeList question_list = xml_doc.DocumentElement.SelectNodes("/exam/question");
                    foreach (XmlNode question_node in question_list)
                    {
                        XMLQuestionsListViewModel question = new XMLQuestionsListViewModel();
                        XmlAttribute question_type = question_node.Attributes["type"];
                        XmlAttribute question_status = question_node.Attributes["status"];
                        XmlAttribute question_unique_id = question_node.Attributes["nQuestionId"];
                        XmlAttribute question_num = question_node.Attributes["nQuestionNum"];
                        XmlAttribute question_topic_uid = question_node.Attributes["nTopicId"];
                        XmlNode question_data = question_node.SelectSingleNode("qcontent");
                        XmlNode question_map_node = question_node.SelectSingleNode("map");
                        XmlNode question_explaination = question_node.SelectSingleNode("explanation");
                        XmlNodeList answer_list = question_node.SelectNodes("answer");
                        // No question_id is assigned during this parse. Ids come only from the
                        // saved session below.
                        question.question_type = Convert.ToInt32(question_type.Value);
                        question.question_status = question_status.Value;
                        question.question_unique_id = question_unique_id.Value;
                        question.question_topic_unique_id = question_topic_uid.Value;
                        question.question_html = question_data.InnerText;
                        question.question_html_temp = question_data.InnerText;
                        question.question_map = question_map_node.InnerText;
                        question.question_explaination = question_explaination.InnerText;
                        // The same starting rule for session type 3 applies here. The saved
                        // q_usr_corr overwrites this value for every restored question.
                        if (session_detail.session_type == 3)
                        {
                            question.question_user_answer_correct = true;
                        }
                        else
                        {
                            question.question_user_answer_correct = false;
                        }

                        List<XMLAnswerViewModel> _ans = new List<XMLAnswerViewModel>();
                        foreach (XmlNode answer_node in answer_list)
                        {
                            string answer_data = null;
                            XmlAttribute answer_correct = answer_node.Attributes["correct"];
                            XmlAttribute answer_unique_id = answer_node.Attributes["nAnswerId"];
                            answer_data = answer_node.InnerText;
                            XMLAnswerViewModel _ViewModelAnswer = new XMLAnswerViewModel();
                            _ViewModelAnswer.answer_correct = Convert.ToInt32(answer_correct.Value);
                            _ViewModelAnswer.answer_unique_id = answer_unique_id.Value;
                            _ViewModelAnswer.answer_html = answer_data;
                            _ans.Add(_ViewModelAnswer);
                        }
                        // Answers stay in file order with no answer_id. The restore below assigns
                        // ids from the saved JSON.
                        if (_ans.Count > 0)
                        {
                            question.XMLAnswer = _ans;
                        }
                        XMLQuestionsList.Add(question);
                    }
                    // The total counts every parsed question, not only the ones restored below.
                    XMLExamDetail.exam_total_questions = XMLQuestionsList.Count;
                }
                catch (Exception ex)
                {
                    error_m = ex.Message;
                }
            });

            // The restore runs outside Task.Run, after the parse. If the parse failed and this
            // step also fails, the parse message is overwritten.
            try
            {
                // session_json must hold a question array. Each entry carries the saved display id
                // q_id, the question's nQuestionId as q_u_id, a type q_t and the user's state.
                var data = JObject.Parse(session_detail.session_json);

                foreach (var item in data["question"].Children())
                {
                    // q_id becomes the question's position in the restored session.
                    int? u_q_id = Convert.ToInt32(item["q_id"]);
                    var q_u_id = item["q_u_id"].ToString();
                    long q_t = Convert.ToInt64(item["q_t"]);
                    bool user_answer_correct = Convert.ToBoolean(item["q_usr_corr"]);
                    bool user_answered = Convert.ToBoolean(item["q_usr_answered"]);
                    bool? user_marked = null;
                    bool? user_noted = null;
                    string user_note = null;
                    // An empty q_usr_mark string means the question was never marked, so
                    // user_marked stays null rather than false. The same empty-string rule applies
                    // to q_usr_map.
                    if (item["q_usr_mark"].ToString() != "")
                    {
                        user_marked = Convert.ToBoolean(item["q_usr_mark"]);
                    }
                    string user_map = null;
                    if (item["q_usr_map"].ToString() != "")
                    {
                        user_map = item["q_usr_map"].ToString();
                    }
                    // Notes are saved as Base64 of UTF-8 text and decoded back here. An absent or
                    // empty note gives an empty comment and leaves question_noted null.
                    if (item["q_usr_note"] != null && item["q_usr_note"].ToString() != "")
                    {
                        byte[] note_bytes = Convert.FromBase64String(item["q_usr_note"].ToString());
                        user_note = Encoding.UTF8.GetString(note_bytes);
                        user_noted = true;
                    }
                    else
                    {
                        user_note = "";
                    }

                    // Each saved entry is matched to a parsed question by nQuestionId, so restored
                    // state follows the question even if its position in the file has changed.
                    var question = XMLQuestionsList.Where(p => p.question_unique_id == q_u_id).FirstOrDefault();
                    question.question_marked = user_marked;
                    question.question_comment = user_note;
                    question.question_noted = user_noted;
                    question.question_user_answer_correct = user_answer_correct;
                    question.question_id = u_q_id;
                    question.question_answered = user_answered;
                    // Types 3, 4 and 5 keep their answer as a saved map string. Other types
                    // restore the selection of each answer option.
                    if (question.question_type == 3 || question.question_type == 4 || question.question_type == 5)
                    {
                        question.question_map_user = user_map;
                    }
                    else
                    {
                        // Each saved answer is found by nAnswerId and gets back its saved display
                        // id a_id and the user's choice. An empty a_usr means the answer was not
                        // selected.
                        foreach (var item2 in item["answers"].Children())
                        {
                            var answer_u_id = item2["a_u_id"].ToString();
                            var temp_xmlanswer = question.XMLAnswer.Where(p => p.answer_unique_id == answer_u_id).SingleOrDefault();
                            var a_id_new = Convert.ToInt32(item2["a_id"]);
                            temp_xmlanswer.answer_id = a_id_new;
                            if (item2["a_usr"].ToString() != "")
                            {
                                bool answer_selected = Convert.ToBoolean(item2["a_usr"]);
                                temp_xmlanswer.answer_user_correct = answer_selected;
                            }
                            else
                            {
                                temp_xmlanswer.answer_user_correct = false;
                            }
                        }
                    }
                    // For types 1 and 2 the answer state is also serialized into question_map_user
                    // in restored display order. Each answer becomes an object whose answer_id
                    // holds the nAnswerId, with the correct flag and the user's choice. If two
                    // answers are restored with ids 2 and 1, the one with id 1 comes first.
                    if (q_t == 1 || q_t == 2)
                    {
                        string answer_map_str = null;
                        answer_map_str = new JObject(new JProperty("answers", new JArray(question.XMLAnswer.OrderBy(p => p.answer_id).Select(p => new JObject(new JProperty("answer_id", p.answer_unique_id), new JProperty("answer_correct", p.answer_correct), new JProperty("answer_by_user", p.answer_user_correct)))))).ToString();
                        question.question_map_user = answer_map_str;
                    }
                }

                // Only questions with a non-null question_id are kept. The parse assigns none, so
                // these are the questions given a q_id above, ordered by that id.
                XMLQuestionsList = XMLQuestionsList.Where(p => p.question_id != null).OrderBy(p => p.question_id).ToList();
            }
            catch (Exception ex)
            {
                error_m = ex.Message;
            }
            // If the restore throws part-way, the list is returned unfiltered and unsorted, with
            // error_m set.
            return Tuple.Create(XMLQuestionsList, XMLSectionsList, XMLExamDetail,error_m);
        }
        /// <summary>
        /// Collects the ids of stored exam files whose section JSON is null or lacks the
        /// total_single_q key that every summary from ParseExamXml carries. The bool is true only
        /// when reading the table failed. In that case the list holds only the ids gathered before
        /// the failure.
        /// </summary>
        public async Task<Tuple<bool,List<long>>> GetOldExamFilesAsync() { 
            List<long> ExamFile_id_list=new List<long>();
            bool ret_bool = false;
            try
            {
                using (var Db = new MyDBContext())
                {
                    // The whole table is loaded with ToList and filtered in memory, so the
                    // Contains test runs in .NET rather than in the database.
                    foreach(var item in Db.ExamFile.ToList())
                    {
                        if (item.file_section_json==null)
                        {
                            ExamFile_id_list.Add(item.file_id);
                        }
                        else
                        {
                            if (!item.file_section_json.Contains("total_single_q"))
                            {
                                ExamFile_id_list.Add(item.file_id);
                            }
                        }
                    }
                }
                ret_bool = false;
            }
            catch (Exception ex)
            {
                var err_msg = ex.Message;
                ret_bool = true;
            }
            return Tuple.Create(ret_bool, ExamFile_id_list); 
        }

        /// <summary>
        /// Inserts an ExamFile row for an imported exam and returns (success, new file_id). For
        /// type 1 exams it asks MainModel for an earlier activated row with the same dbExamId. If
        /// that row has not expired, the new row inherits its activation fields; otherwise the row
        /// is stored unactivated. Other types are stored with file_activated 1 for type 2 and 0 for
        /// the rest.
        /// </summary>
        public Tuple<bool, long> SaveExamFile(int section_count, XMLExamDetailViewModel exam_details, string exam_file_name, string file_foldername, string data_section)
        {
            bool ret_status = false;
            long ret_file_id = 0;
            // One tick value stamps file_added_date and, when activation is copied,
            // file_activated_date. Both are stored as the decimal string of DateTime.Now.Ticks.
            long curr_Ticks = DateTime.Now.Ticks;
            try
            {
                // A null header inserts nothing but still reaches ret_status = true, giving (true,
                // 0).
                if (exam_details != null)
                {
                    if (exam_details.exam_type == 1)
                    {
                        MainModel Mm = new MainModel();
                        // IfOldAvailableAndActivated is queried by dbExamId. Its result is used as
                        // a sequence whose first item holds the activation fields to copy.
                        var chk_file = Mm.IfOldAvailableAndActivated(exam_details.dbExamId);
                        if (chk_file != null)
                        {
                            // Take(1).SingleOrDefault() yields the first row, or the default when
                            // the sequence is empty.
                            var single_chk_file = chk_file.Take(1).SingleOrDefault();
                            // Activation carries over only while file_expiry_date_temp is later
                            // than the current time. An expired earlier activation gives a new,
                            // unactivated row.
                            if (single_chk_file.file_expiry_date_temp > DateTime.Now)
                            {
                                using (var Db = new MyDBContext())
                                {
                                    // file_exam_id is an int, so dbExamId is cast down from long.
                                    // The copied key, record and purchase fields are the ones
                                    // LoadExamFileAsync later compares against the decrypted
                                    // record.
                                    ExamFile file = new ExamFile()
                                    {
                                        file_name = exam_file_name,
                                        file_exam_id = (int)exam_details.dbExamId,
                                        file_folder_name = file_foldername,
                                        file_added_date = curr_Ticks.ToString(),
                                        file_quesions = exam_details.exam_total_questions,
                                        file_sections = section_count,
                                        file_version = exam_details.exam_version,
                                        file_code = exam_details.exam_code,
                                        file_vendor = exam_details.exam_vendor,
                                        file_desc = exam_details.exam_desc,
                                        file_type = exam_details.exam_type,
                                        file_buy_link = exam_details.nExamLink,
                                        file_section_json = data_section,
                                        file_activated = (int)single_chk_file.file_activated,
                                        file_account_email = single_chk_file.file_account_email,
                                        file_activated_date = curr_Ticks.ToString(),
                                        file_activation_key = single_chk_file.file_activation_key,
                                        file_activation_key_r = single_chk_file.file_activation_key_r,
                                        file_expiry_date = single_chk_file.file_expiry_date,
                                        file_purchase_key = single_chk_file.file_purchase_key                                                                                                                     
                                    };
                                    Db.ExamFile.Add(file);
                                    Db.SaveChanges();
                                    // file_id is read after SaveChanges, once the database has
                                    // assigned it.
                                    ret_file_id= file.file_id;
                                }
                            }
                            else
                            {
                                // Expired activation: the row is stored without activation fields.
                                // exam_type is 1 here, so the ternary gives file_activated 0.
                                using (var Db = new MyDBContext())
                                {
                                    ExamFile file = new ExamFile()
                                    {
                                        file_name = exam_file_name,
                                        file_exam_id = (int)exam_details.dbExamId,
                                        file_folder_name = file_foldername,
                                        file_added_date = curr_Ticks.ToString(),
                                        file_quesions = exam_details.exam_total_questions,
                                        file_sections = section_count,
                                        file_version = exam_details.exam_version,
                                        file_code = exam_details.exam_code,
                                        file_vendor = exam_details.exam_vendor,
                                        file_desc = exam_details.exam_desc,
                                        file_type = exam_details.exam_type,
                                        file_buy_link = exam_details.nExamLink,
                                        file_section_json = data_section,
                                        file_activated = exam_details.exam_type == 2 ? 1 : 0
                                    };
                                    Db.ExamFile.Add(file);
                                    Db.SaveChanges();
                                    ret_file_id = file.file_id;
                                }
                            }
                        }
                        else
                        {
                            // No earlier activated row: the same unactivated insert as in the
                            // expired case.
                            using (var Db = new MyDBContext())
                            {
                                ExamFile file = new ExamFile()
                                {
                                    file_name = exam_file_name,
                                    file_exam_id = (int)exam_details.dbExamId,
                                    file_folder_name = file_foldername,
                                    file_added_date = curr_Ticks.ToString(),
                                    file_quesions = exam_details.exam_total_questions,
                                    file_sections = section_count,
                                    file_version = exam_details.exam_version,
                                    file_code = exam_details.exam_code,
                                    file_vendor = exam_details.exam_vendor,
                                    file_desc = exam_details.exam_desc,
                                    file_type = exam_details.exam_type,
                                    file_buy_link = exam_details.nExamLink,
                                    file_section_json = data_section,
                                    file_activated = exam_details.exam_type == 2 ? 1 : 0
                                };
                                Db.ExamFile.Add(file);
                                Db.SaveChanges();
                                ret_file_id = file.file_id;
                            }
                        }

                    }
                    else
                    {
                        // Types other than 1 need no activation. Type 2 is stored as activated and
                        // any other type as not activated.
                        using (var Db = new MyDBContext())
                        {
                            ExamFile file = new ExamFile()
                            {
                                file_name = exam_file_name,
                                file_exam_id = (int)exam_details.dbExamId,
                                file_folder_name = file_foldername,
                                file_added_date = curr_Ticks.ToString(),
                                file_quesions = exam_details.exam_total_questions,
                                file_sections = section_count,
                                file_version = exam_details.exam_version,
                                file_code = exam_details.exam_code,
                                file_vendor = exam_details.exam_vendor,
                                file_desc = exam_details.exam_desc,
                                file_type = exam_details.exam_type,
                                file_buy_link = exam_details.nExamLink,
                                file_section_json = data_section,
                                file_activated = exam_details.exam_type == 2 ? 1 : 0
                            };
                            Db.ExamFile.Add(file);
                            Db.SaveChanges();
                            ret_file_id = file.file_id;
                        }
                    }
                }
                // Reached after any successful insert, or after a null header.
                ret_status = true;
            }
            catch (Exception ex)
            {
                var error_msg = ex.Message;
                // Any failure, including a database error, is reported as false with the id still
                // 0.
                ret_status = false;
            }
            return Tuple.Create(ret_status, ret_file_id);
        }

        /// <summary>
        /// Performs the same steps as SaveExamFile, with the same arguments and the same result. A
        /// change to the insert rules in one needs the same change in the other, or imports through
        /// the two paths will differ.
        /// </summary>
        public Tuple<bool, long> SaveExamFileAlt(int section_count, XMLExamDetailViewModel exam_details, string exam_file_name, string file_foldername, string data_section)
        {
            bool ret_status = false;
            long ret_file_id = 0;
            long curr_Ticks = DateTime.Now.Ticks;
            try
            {
                if (exam_details != null)
                {
                    if (exam_details.exam_type == 1)
                    {
                        MainModel Mm = new MainModel();
                        // The earlier activated row is looked up by dbExamId, exactly as in
                        // SaveExamFile.
                        var chk_file = Mm.IfOldAvailableAndActivated(exam_details.dbExamId);
                        if (chk_file != null)
                        {
                            var single_chk_file = chk_file.Take(1).SingleOrDefault();
                            // The same expiry rule applies: only a row whose file_expiry_date_temp
                            // is later than now passes its activation on.
                            if (single_chk_file.file_expiry_date_temp > DateTime.Now)
                            {
                                using (var Db = new MyDBContext())
                                {
                                    ExamFile file = new ExamFile()
                                    {
                                        file_name = exam_file_name,
                                        file_exam_id = (int)exam_details.dbExamId,
                                        file_folder_name = file_foldername,
                                        file_added_date = curr_Ticks.ToString(),
                                        file_quesions = exam_details.exam_total_questions,
                                        file_sections = section_count,
                                        file_version = exam_details.exam_version,
                                        file_code = exam_details.exam_code,
                                        file_vendor = exam_details.exam_vendor,
                                        file_desc = exam_details.exam_desc,
                                        file_type = exam_details.exam_type,
                                        file_buy_link = exam_details.nExamLink,
                                        file_section_json = data_section,
                                        file_activated = (int)single_chk_file.file_activated,
                                        file_account_email = single_chk_file.file_account_email,
                                        file_activated_date = curr_Ticks.ToString(),
                                        file_activation_key = single_chk_file.file_activation_key,
                                        file_activation_key_r = single_chk_file.file_activation_key_r,
                                        file_expiry_date = single_chk_file.file_expiry_date,
                                        file_purchase_key = single_chk_file.file_purchase_key                                                                                                                     
                                    };
                                    Db.ExamFile.Add(file);
                                    Db.SaveChanges();
                                    ret_file_id= file.file_id;
                                }
                            }
                            else
                            {
                                using (var Db = new MyDBContext())
                                {
                                    ExamFile file = new ExamFile()
                                    {
                                        file_name = exam_file_name,
                                        file_exam_id = (int)exam_details.dbExamId,
                                        file_folder_name = file_foldername,
                                        file_added_date = curr_Ticks.ToString(),
                                        file_quesions = exam_details.exam_total_questions,
                                        file_sections = section_count,
                                        file_version = exam_details.exam_version,
                                        file_code = exam_details.exam_code,
                                        file_vendor = exam_details.exam_vendor,
                                        file_desc = exam_details.exam_desc,
                                        file_type = exam_details.exam_type,
                                        file_buy_link = exam_details.nExamLink,
                                        file_section_json = data_section,
                                        file_activated = exam_details.exam_type == 2 ? 1 : 0
                                    };
                                    Db.ExamFile.Add(file);
                                    Db.SaveChanges();
                                    ret_file_id = file.file_id;
                                }
                            }
                        }
                        else
                        {
                            using (var Db = new MyDBContext())
                            {
                                ExamFile file = new ExamFile()
                                {
                                    file_name = exam_file_name,
                                    file_exam_id = (int)exam_details.dbExamId,
                                    file_folder_name = file_foldername,
                                    file_added_date = curr_Ticks.ToString(),
                                    file_quesions = exam_details.exam_total_questions,
                                    file_sections = section_count,
                                    file_version = exam_details.exam_version,
                                    file_code = exam_details.exam_code,
                                    file_vendor = exam_details.exam_vendor,
                                    file_desc = exam_details.exam_desc,
                                    file_type = exam_details.exam_type,
                                    file_buy_link = exam_details.nExamLink,
                                    file_section_json = data_section,
                                    file_activated = exam_details.exam_type == 2 ? 1 : 0
                                };
                                Db.ExamFile.Add(file);
                                Db.SaveChanges();
                                ret_file_id = file.file_id;
                            }
                        }

                    }
                    else
                    {
                        using (var Db = new MyDBContext())
                        {
                            ExamFile file = new ExamFile()
                            {
                                file_name = exam_file_name,
                                file_exam_id = (int)exam_details.dbExamId,
                                file_folder_name = file_foldername,
                                file_added_date = curr_Ticks.ToString(),
                                file_quesions = exam_details.exam_total_questions,
                                file_sections = section_count,
                                file_version = exam_details.exam_version,
                                file_code = exam_details.exam_code,
                                file_vendor = exam_details.exam_vendor,
                                file_desc = exam_details.exam_desc,
                                file_type = exam_details.exam_type,
                                file_buy_link = exam_details.nExamLink,
                                file_section_json = data_section,
                                file_activated = exam_details.exam_type == 2 ? 1 : 0
                            };
                            Db.ExamFile.Add(file);
                            Db.SaveChanges();
                            ret_file_id = file.file_id;
                        }
                    }
                }
                ret_status = true;
            }
            catch (Exception ex)
            {
                var error_msg = ex.Message;
                ret_status = false;
            }
            return Tuple.Create(ret_status, ret_file_id);
        }

        /// <summary>
        /// Replaces the stored section JSON of one ExamFile row and returns true once saved. An
        /// unknown file_id gives a null row, so the assignment throws and the catch returns false.
        /// </summary>
        public bool UpdateFileSectionJson(long file_id, string exam_file_json)
        {
            long file_id_param = file_id;
            bool ret_status = false;
            try
            {
                using (var Db = new MyDBContext())
                {
                    var chk_cur_file = Db.ExamFile
                    .FirstOrDefault(p => p.file_id == file_id_param);
                    chk_cur_file.file_section_json = exam_file_json;
                    Db.SaveChanges();
                }
                ret_status = true;
            }
            catch (Exception ex)
            {
                var error_msg = ex.Message;
                ret_status = false;
            }
            return ret_status;
        }

        /// <summary>
        /// Reads the img attribute of a map XML whose document element is map. It returns null when
        /// the root is another element or the string does not parse. A map element without img
        /// throws on .Value and also ends in null.
        /// </summary>
        private string GetMapImageLocation(string input_xml)
        {
            string image_location = null;
            try
            {
                XmlDocument xml_doc = new XmlDocument();
                xml_doc.LoadXml(input_xml);
                var map_node = xml_doc.DocumentElement.SelectSingleNode("/map");
                if (map_node != null)
                {
                    image_location = map_node.Attributes["img"].Value;
                }
            }
            catch (Exception ex)
            {
                var err_m = ex.Message;
            }
            return image_location;
        }

    }
}
