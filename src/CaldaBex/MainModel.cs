/*
 * Each public method opens its own short-lived MyDBContext, runs its queries or updates against
 * the ExamFile, SessionExam or MainOption sets, and copies entity fields into view-model objects,
 * so callers never receive tracked entities. The only state shared between calls is the
 * DatalayerClass instance built in the constructor, which decrypt_date uses to turn stored
 * encrypted expiry values into nullable DateTime values. IfOldAvailableAndActivated depends on
 * decrypt_date to order its results, and disable_files changes the same rows the readers return.
 * Error handling differs by method: CheckDBAvailable and GetAllAddedFiles catch everything, while
 * the rest let query exceptions reach the caller.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Drawing.Printing;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Web;
using Microsoft.EntityFrameworkCore;

namespace CaldaBex
{
    /// <summary>
    /// Holds no database connection between calls; every method creates and disposes its own
    /// context, so an instance can be kept and reused for the life of the window that owns it.
    /// </summary>
    public class MainModel
    {


        /// <summary>
        /// Assigned once in the constructor and used only by decrypt_date, so it is set before any
        /// public method can run.
        /// </summary>
        DatalayerClass datalayerClass;

        /// <summary>
        /// Probes the database by running a real query, returning true only if that query completes
        /// without throwing.
        /// </summary>
        public bool CheckDBAvailable()
        {
            bool isAvailable = false;
            try
            {
                using (var context = new MyDBContext())
                {
                    // Count executes immediately against the ExamFile table, which forces the
                    // connection to open; creating the context alone would not touch the database,
                    // so without this call the probe would report success even when the file or
                    // table is missing.
                    context.ExamFile.Count();

                    isAvailable = true;
                }
            }
            catch
            {
                // Any exception, whether from opening the connection or from a missing table, is
                // treated the same way and reported as unavailable; the exception itself is
                // discarded.
                isAvailable = false;
            }

            return isAvailable;
        }

        /// <summary>
        /// Returns imported exam files newest first by file_id, filtered by file_type_filter: 0 returns
        /// every row, 1 returns rows whose file_type is 1, and any other value, including
        /// negatives, returns rows whose file_type is 2. Each branch copies the same set of fields.
        /// On any exception the method returns null instead of an empty list, so callers must check
        /// for null as well as for an empty result.
        /// </summary>
        public List<ExamFileViewModel> GetAllAddedFiles(int file_type_filter)
        {
            try
            {
                using (var context = new MyDBContext())
                {


                    // For example, file_type_filter 1 takes the second branch and keeps only file_type 1
                    // rows, while file_type_filter 5 falls through to the last branch and behaves
                    // exactly like 2.
                    if (file_type_filter == 0)
                    {
                        return (from p in context.ExamFile

                                select new ExamFileViewModel
                                {
                                    file_account_email = p.file_account_email,
                                    file_activated = p.file_activated,
                                    file_activation_key = p.file_activation_key,
                                    file_activation_key_r = p.file_activation_key_r,
                                    file_added_date = p.file_added_date,
                                    file_code = p.file_code,
                                    file_desc = p.file_desc,
                                    file_folder_name = p.file_folder_name,

                                    file_id = p.file_id,
                                    file_name = p.file_name,
                                    file_quesions = p.file_quesions,
                                    file_sections = p.file_sections,


                                    file_purchase_key = p.file_purchase_key,
                                    file_type = p.file_type,
                                    file_vendor = p.file_vendor,
                                    file_version = p.file_version,
                                    file_expiry_date = p.file_expiry_date,
                                    file_exam_id = p.file_exam_id,

                                    file_buy_link = p.file_buy_link,
                                    file_activated_date = p.file_activated_date,
                                    file_section_json = p.file_section_json


                                }).OrderByDescending(x => x.file_id).ToList();
                    }
                    else if (file_type_filter == 1)
                    {
                        // The where clause runs in the database, before the projection and the
                        // ordering by file_id.
                        return (from p in context.ExamFile
                                where p.file_type == 1
                                select new ExamFileViewModel
                                {
                                    file_account_email = p.file_account_email,
                                    file_activated = p.file_activated,
                                    file_activation_key = p.file_activation_key,
                                    file_activation_key_r = p.file_activation_key_r,
                                    file_added_date = p.file_added_date,
                                    file_code = p.file_code,
                                    file_desc = p.file_desc,
                                    file_folder_name = p.file_folder_name,

                                    file_id = p.file_id,
                                    file_name = p.file_name,
                                    file_quesions = p.file_quesions,
                                    file_sections = p.file_sections,


                                    file_purchase_key = p.file_purchase_key,
                                    file_type = p.file_type,
                                    file_vendor = p.file_vendor,
                                    file_version = p.file_version,
                                    file_expiry_date = p.file_expiry_date,
                                    file_exam_id = p.file_exam_id,

                                    file_buy_link = p.file_buy_link,
                                    file_activated_date = p.file_activated_date,
                                    file_section_json = p.file_section_json



                                }).OrderByDescending(x => x.file_id).ToList();
                    }
                    else
                    {
                        // This branch is the catch-all, so any file_type_filter value other than 0 or 1
                        // lands here and returns only file_type 2 rows.
                        return (from p in context.ExamFile
                                where p.file_type == 2
                                select new ExamFileViewModel
                                {
                                    file_account_email = p.file_account_email,
                                    file_activated = p.file_activated,
                                    file_activation_key = p.file_activation_key,
                                    file_activation_key_r = p.file_activation_key_r,
                                    file_added_date = p.file_added_date,
                                    file_code = p.file_code,
                                    file_desc = p.file_desc,
                                    file_folder_name = p.file_folder_name,

                                    file_id = p.file_id,
                                    file_name = p.file_name,
                                    file_quesions = p.file_quesions,
                                    file_sections = p.file_sections,


                                    file_purchase_key = p.file_purchase_key,
                                    file_type = p.file_type,
                                    file_vendor = p.file_vendor,
                                    file_version = p.file_version,
                                    file_expiry_date = p.file_expiry_date,
                                    file_exam_id = p.file_exam_id,

                                    file_buy_link = p.file_buy_link,
                                    file_activated_date = p.file_activated_date,
                                    file_section_json = p.file_section_json



                                }).OrderByDescending(x => x.file_id).ToList();
                    }
                }
            }
            catch
            {
                // Hides the cause of the failure; a null here can come from a connection problem,
                // a schema mismatch or a mapping error alike.
                return null;
            }
        }


        /// <summary>
        /// Looks up one exam file by its key and returns a detached copy, or null when no row has
        /// that file_id. There is no try/catch, so database errors reach the caller.
        /// </summary>
        public ExamFileViewModel GetSingleFileDetail(long file_id)
        {
            using (var context = new MyDBContext())
            {
                // SingleOrDefault throws InvalidOperationException if more than one row matches,
                // so this relies on file_id being unique in the table.
                var result = context.ExamFile.Where(p => p.file_id == file_id).SingleOrDefault();


                if (result == null)
                {
                    return null;
                }

                // The returned object carries every ExamFile column that the list queries copy,
                // including the encrypted expiry value, so callers that need a readable date must
                // pass file_expiry_date through decrypt_date themselves.
                return new ExamFileViewModel {
                    file_exam_id = result.file_exam_id,
                    file_account_email = result.file_account_email,
                    file_activated = result.file_activated,
                    file_activation_key = result.file_activation_key,
                    file_activation_key_r = result.file_activation_key_r,
                    file_added_date = result.file_added_date,
                    file_code = result.file_code,
                    file_desc = result.file_desc,
                    file_folder_name = result.file_folder_name,

                    file_id = result.file_id,
                    file_name = result.file_name,
                    file_quesions = result.file_quesions,
                    file_sections = result.file_sections,


                    file_purchase_key = result.file_purchase_key,
                    file_type = result.file_type,
                    file_vendor = result.file_vendor,
                    file_version = result.file_version,
                    file_expiry_date = result.file_expiry_date,

                    file_buy_link = result.file_buy_link,
                    file_activated_date = result.file_activated_date,
                    file_section_json = result.file_section_json
                };
            }
        }


        /// <summary>
        /// Returns the file_id of a row whose file_name equals fileName exactly, or null when there
        /// is none. The match is plain equality, so case handling depends on the database's string
        /// comparison.
        /// </summary>
        public long? IfFileAlreadyExist(string fileName)
        {
            using (var context = new MyDBContext())
            {
                // The count is a separate round trip made before the row is fetched; with zero
                // matches the method returns null without running the second query.
                var count = context.ExamFile.Where(p => p.file_name == fileName).Count();
                if (count > 0)
                {
                    // Take(1) keeps SingleOrDefault from throwing when several rows share the same
                    // name; in that case the first row the database yields is used, with no
                    // ordering applied, so which file_id comes back is not fixed.
                    var result = context.ExamFile.Where(p => p.file_name == fileName).Take(1).SingleOrDefault();
                    if (result == null)
                    {
                        return null;
                    }

                    return result.file_id;
                }
                else
                {
                    return null;
                }

            }
        }


        /// <summary>
        /// Loads one session by session_exam_id and returns a copy that includes its owning
        /// file_id, or null when the id is unknown. Database errors are not caught here.
        /// </summary>
        public SessionExamViewModel GetSingleSessionDetail(long session_id)
        {
            using (var context = new MyDBContext())
            {
                // SingleOrDefault throws if more than one session shares this id, so it relies on
                // session_exam_id being unique.
                var result = context.SessionExam.Where(p => p.session_exam_id == session_id).SingleOrDefault();

                if (result == null)
                {
                    return null;
                }

                // Nullable columns are copied as they are, so a null in the row stays null in the
                // view model.
                return new SessionExamViewModel
                {
                    session_candidate_name = result.session_candidate_name,
                    session_exam_end_time = result.session_exam_end_time,
                    session_exam_id = result.session_exam_id,
                    session_exam_start_time = result.session_exam_start_time,

                    session_obtained_score = result.session_obtained_score,


                    session_passing_score = result.session_passing_score,

                    session_save = result.session_save,

                    session_shuffle_options = result.session_shuffle_options,
                    session_shuffle_questions = result.session_shuffle_questions,


                    session_timer_min = result.session_timer_min,


                    session_timer_on = result.session_timer_on,

                    session_take_questions = result.session_take_questions,
                    session_type = result.session_type,
                    session_enable_show_answer_btn = result.session_enable_show_answer_btn,
                    session_timer_elapsed_min = result.session_timer_elapsed_min,
                    session_sectiions_json = result.session_sectiions_json,
                    session_index = result.session_index,
                    session_json = result.session_json,



                    session_save_time = result.session_save_time,

                    file_id = result.file_id
                };
            }
        }

        /// <summary>
        /// Returns every session recorded for one exam file, newest session id first, with no
        /// filter on whether the session ended or was saved. An unknown file id gives an empty list
        /// rather than null.
        /// </summary>
        public List<SessionExamViewModel> GetALLSessionHistoryOfFile(long file_idd)
        {
            using (var context = new MyDBContext())
            {
                // The projection does not set file_id or any of the file_ columns, so entries in
                // this list carry whatever defaults SessionExamViewModel gives those properties.
                return (from p in context.SessionExam.Where(p => p.file_id == file_idd)

                        select new SessionExamViewModel
                        {
                            session_candidate_name = p.session_candidate_name,
                            session_exam_end_time = p.session_exam_end_time,
                            session_exam_id = p.session_exam_id,
                            session_exam_start_time = p.session_exam_start_time,

                            session_obtained_score = p.session_obtained_score,


                            session_passing_score = p.session_passing_score,

                            session_save = p.session_save,

                            session_shuffle_options = p.session_shuffle_options,
                            session_shuffle_questions = p.session_shuffle_questions,


                            session_timer_min = p.session_timer_min,


                            session_timer_on = p.session_timer_on,

                            session_take_questions = p.session_take_questions,
                            session_type = p.session_type,
                            session_enable_show_answer_btn = p.session_enable_show_answer_btn,
                            session_timer_elapsed_min = p.session_timer_elapsed_min,
                            session_sectiions_json = p.session_sectiions_json,
                            session_index = p.session_index,
                            session_json = p.session_json,



                            session_save_time = p.session_save_time

                        }).OrderByDescending(x => x.session_exam_id).ToList();
            }
        }

        /// <summary>
        /// Returns the sessions that have ended (session_ended equal to 1) and whose exam file has
        /// file_type 1, newest first, with a few columns of the owning file copied onto each entry.
        /// </summary>
        public List<SessionExamViewModel> GetAllHistory()
        {
            using (var context = new MyDBContext())
            {
                // The condition reaches through the ExamFile navigation property, which Entity
                // Framework turns into a join inside the SQL query, so sessions of type 2 files
                // never leave the database.
                return (from p in context.SessionExam.Where(p => p.ExamFile.file_type == 1 && p.session_ended == 1)

                        select new SessionExamViewModel
                        {
                            session_candidate_name = p.session_candidate_name,
                            session_exam_end_time = p.session_exam_end_time,
                            session_exam_id = p.session_exam_id,
                            session_exam_start_time = p.session_exam_start_time,

                            session_obtained_score = p.session_obtained_score,


                            session_passing_score = p.session_passing_score,

                            session_save = p.session_save,

                            session_shuffle_options = p.session_shuffle_options,
                            session_shuffle_questions = p.session_shuffle_questions,


                            session_timer_min = p.session_timer_min,


                            session_timer_on = p.session_timer_on,

                            session_take_questions = p.session_take_questions,
                            session_type = p.session_type,
                            session_enable_show_answer_btn = p.session_enable_show_answer_btn,
                            session_timer_elapsed_min = p.session_timer_elapsed_min,
                            session_sectiions_json = p.session_sectiions_json,
                            session_index = p.session_index,
                            session_json = p.session_json,



                            session_save_time = p.session_save_time,

                            file_id = p.file_id,
                            file_code = p.ExamFile.file_code,
                            file_desc = p.ExamFile.file_desc,
                            file_type = p.ExamFile.file_type,
                            file_vendor = p.ExamFile.file_vendor,
                            file_version = p.ExamFile.file_version


                        }).OrderByDescending(x => x.session_exam_id).ToList();
            }
        }

        /// <summary>
        /// Returns the sessions that have a saved time, for files of file_type 1, newest first.
        /// Unlike GetAllHistory it does not check session_ended, so a session that was both saved
        /// and finished appears in both lists.
        /// </summary>
        public List<SessionExamViewModel> GetAllSissions()
        {
            using (var context = new MyDBContext())
            {
                // A session counts as saved only when session_save_time is not null; a session
                // whose session_save flag is set but which has no save time is left out.
                return (from p in context.SessionExam.Where(p => p.ExamFile.file_type == 1 && p.session_save_time != null)

                        select new SessionExamViewModel
                        {
                            session_candidate_name = p.session_candidate_name,
                            session_exam_end_time = p.session_exam_end_time,
                            session_exam_id = p.session_exam_id,
                            session_exam_start_time = p.session_exam_start_time,

                            session_obtained_score = p.session_obtained_score,


                            session_passing_score = p.session_passing_score,

                            session_save = p.session_save,

                            session_shuffle_options = p.session_shuffle_options,
                            session_shuffle_questions = p.session_shuffle_questions,


                            session_timer_min = p.session_timer_min,


                            session_timer_on = p.session_timer_on,

                            session_take_questions = p.session_take_questions,
                            session_type = p.session_type,
                            session_enable_show_answer_btn = p.session_enable_show_answer_btn,
                            session_timer_elapsed_min = p.session_timer_elapsed_min,
                            session_sectiions_json = p.session_sectiions_json,
                            session_index = p.session_index,
                            session_json = p.session_json,



                            session_save_time = p.session_save_time,

                            file_id = p.file_id,
                            file_code = p.ExamFile.file_code,
                            file_desc = p.ExamFile.file_desc,
                            file_type = p.ExamFile.file_type,
                            file_vendor = p.ExamFile.file_vendor,
                            file_version = p.ExamFile.file_version

                        }).OrderByDescending(x => x.session_exam_id).ToList();
            }
        }

        /// <summary>
        /// Reads the one settings row, the one whose option_id is 1, and returns a copy of it, or
        /// null when that row does not exist; no default settings are created here.
        /// </summary>
        public OptionsViewModel GetAllOptions()
        {
            using (var context = new MyDBContext())
            {
                // Any other rows in MainOption are ignored, because the lookup is pinned to
                // option_id 1.
                var result = context.MainOption.Where(p => p.option_id == 1).SingleOrDefault();

                if (result == null)
                {
                    return null;
                }

                return new OptionsViewModel
                {
                    option_default_name = result.option_default_name,
                    option_id = result.option_id,
                    option_password = result.option_password,
                    option_pause_btn = result.option_pause_btn,
                    option_prev_btn = result.option_prev_btn,
                    option_proxy_address = result.option_proxy_address,
                    option_proxy_port = result.option_proxy_port,


                    option_proxy_protocol = result.option_proxy_protocol,


                    option_review_btn = result.option_review_btn,
                    option_show_answer_btn = result.option_show_answer_btn,
                    option_shuffle_options = result.option_shuffle_options,
                    option_shuffle_question = result.option_shuffle_question,
                    option_text_size = result.option_text_size,
                    option_username = result.option_username,
                    option_use_proxy = result.option_use_proxy
                };
            }
        }

        /// <summary>
        /// Finds the activated copies of one exam (same file_exam_id, file_activated equal to 1,
        /// file_type 1) and returns them sorted by decrypted expiry date, earliest first. Returns
        /// null, not an empty list, when there are none.
        /// </summary>
        public List<ExamFileViewModel> IfOldAvailableAndActivated(long exam_id)
        {
            using (var context = new MyDBContext())
            {
                // Filtering and the first ordering run in the database; the list is materialized
                // here because decrypt_date is ordinary C# that Entity Framework cannot translate
                // into SQL.
                var files_with_exam_id = (from p in context.ExamFile
                                          .Where(p => p.file_exam_id == exam_id && p.file_activated == 1 && p.file_type == 1)
                                          select new ExamFileViewModel
                                          {
                                              file_account_email = p.file_account_email,
                                              file_activated = p.file_activated,
                                              file_activation_key = p.file_activation_key,
                                              file_activation_key_r = p.file_activation_key_r,
                                              file_added_date = p.file_added_date,
                                              file_code = p.file_code,
                                              file_desc = p.file_desc,
                                              file_folder_name = p.file_folder_name,

                                              file_id = p.file_id,
                                              file_name = p.file_name,
                                              file_quesions = p.file_quesions,
                                              file_sections = p.file_sections,


                                              file_purchase_key = p.file_purchase_key,
                                              file_type = p.file_type,
                                              file_vendor = p.file_vendor,
                                              file_version = p.file_version,
                                              file_expiry_date = p.file_expiry_date,
                                              file_exam_id = p.file_exam_id,

                                              file_buy_link = p.file_buy_link,
                                              file_activated_date = p.file_activated_date,
                                              file_section_json = p.file_section_json

                                          }).OrderByDescending(x => x.file_id).ToList();

                // With no matching rows the loop and the sort are skipped and the null below is
                // returned.
                if (files_with_exam_id.Count > 0)
                {
                    foreach (var file in files_with_exam_id)
                    {
                        // Fills the in-memory property used only for sorting; a value that cannot
                        // be decrypted becomes null, while one that decrypts but is not numeric
                        // makes Convert.ToInt64 throw out of this method.
                        file.file_expiry_date_temp = decrypt_date(file.file_expiry_date);
                    }

                    // OrderBy on a nullable DateTime places nulls first, and because OrderBy is
                    // stable, ties keep the earlier descending file_id order. Example: file 9 with
                    // an undecryptable expiry, file 7 expiring later, file 5 expiring earlier come
                    // back as 9, 5, 7.
                    return files_with_exam_id.OrderBy(p => p.file_expiry_date_temp).ToList();
                }

                return null;
            }
        }

        /// <summary>
        /// Deactivates each listed file and removes all of its sessions, in list order, inside a
        /// single context. Each file's reset is saved before its sessions are looked up, and every
        /// save commits on its own, so an exception partway through leaves earlier files already
        /// deactivated.
        /// </summary>
        public void disable_files(List<FileValidViewModel> disabled_files)
        {
            using (var context = new MyDBContext())
            {
                foreach (var files in disabled_files)
                {
                    // Only file_id is read from each FileValidViewModel; if the same id appears
                    // twice in the list, the second pass updates the already reset row again.
                    var file_to_disable = context.ExamFile.Where(p => p.file_id == files.file_id).FirstOrDefault();
                    // Setting file_activated to 0 removes the row from IfOldAvailableAndActivated,
                    // which only returns files with file_activated equal to 1.
                    file_to_disable.file_activated = 0;
                    file_to_disable.file_purchase_key = null;
                    file_to_disable.file_account_email = null;
                    file_to_disable.file_activation_key = null;
                    file_to_disable.file_activation_key_r = null;
                    file_to_disable.file_activated_date = null;
                    file_to_disable.file_expiry_date = null;
                    // Saving here, before touching the sessions, commits the deactivation even if
                    // a later session delete fails.
                    context.SaveChanges();

                    // Collects every session belonging to the file, saved, finished or neither, so
                    // none of them survive the deactivation.
                    var list_of_session_to_delete = context.SessionExam.Where(p => p.file_id == files.file_id).ToList();
                    if (list_of_session_to_delete.Count > 0)
                    {
                        foreach (var session in list_of_session_to_delete)
                        {
                            // This query runs in the same context that loaded the list above, so
                            // it resolves to the entity that context is already tracking, which is
                            // then marked for removal.
                            var session_to_delete = context.SessionExam.Where(p => p.session_exam_id == session.session_exam_id).FirstOrDefault();
                            context.SessionExam.Remove(session_to_delete);
                            // Saving inside the loop commits each delete on its own, so a failure
                            // partway leaves the earlier sessions already removed.
                            context.SaveChanges();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Turns an encrypted expiry value into a date through two DatalayerClass calls:
        /// DecryptString, then UnixTimeStampToDateTime on the decrypted text parsed as a long.
        /// Returns null when DecryptString reports failure.
        /// </summary>
        public DateTime? decrypt_date(string enc_expiry_date)
        {
            string expiry = null;

            // DecryptString receives the stored value exactly as read, and its result is checked
            // against one literal value below.
            expiry = datalayerClass.DecryptString(enc_expiry_date);
            // Only the exact literal "error" is treated as failure; any other text goes on to
            // Convert.ToInt64, which throws FormatException when that text is not a whole number.
            if (expiry != "error")
            {
                // Convert.ToInt64 accepts an optional sign and surrounding whitespace, so a value
                // such as " 42" parses to 42 before it is passed on.
                return datalayerClass.UnixTimeStampToDateTime(Convert.ToInt64(expiry));
            }

            // Callers see null both for a value that could not be decrypted and for no date at
            // all, and IfOldAvailableAndActivated sorts both of these ahead of real dates.
            return null;
        }

        /// <summary>
        /// Creates the DatalayerClass that decrypt_date depends on; no database work happens until
        /// a method is called.
        /// </summary>
        public MainModel()
        {
            datalayerClass = new DatalayerClass();
        }
    }


}
