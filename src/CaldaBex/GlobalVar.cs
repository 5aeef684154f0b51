/*
 * Holds process-wide state that windows share through static fields: start-up flags, the data
 * folder name, and the current session, exam file, parsed questions, topics and exam detail that
 * one window fills and another reads.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CaldaBex;

public static class GlobalVar
{
	public static bool WindowMaximized;

	public static bool CheckedLaunchUpdates;

	public static string MainFolder;

	public static bool FirstLaunch;

	public static bool CheckedFilesIfValid;

	public static bool CheckedFilesSectionIfValid;

	public static bool CheckedWebViewIfValid;

	public static WindowsViewModel start_detail;

	public static SessionExamViewModel session_detail;

	public static ExamFileViewModel exam_file_detail;

	public static List<XMLQuestionsListViewModel> Questions_List;

	public static List<XMLSectionViewModel> Topics_List;

	public static XMLExamDetailViewModel exam_detail;

	/// <summary>
	/// Runs once before first use, so every flag starts false, both lists start empty and each view
	/// model starts as a fresh object rather than null.
	/// </summary>
	static GlobalVar()
	{
		WindowMaximized = false;
		CheckedLaunchUpdates = false;
		MainFolder = "CalmeVel";
		FirstLaunch = false;
		CheckedFilesIfValid = false;
		CheckedFilesSectionIfValid = false;
		CheckedWebViewIfValid = false;
		start_detail = new WindowsViewModel();
		session_detail = new SessionExamViewModel();
		exam_file_detail = new ExamFileViewModel();
		Questions_List = new List<XMLQuestionsListViewModel>();
		Topics_List = new List<XMLSectionViewModel>();
		exam_detail = new XMLExamDetailViewModel();
	}
}
