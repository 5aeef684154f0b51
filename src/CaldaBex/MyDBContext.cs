/*
 * Maps the ExamFile, SessionExam and MainOption entity sets to tables of the same names in a
 * SQLite database file under the user's roaming application-data folder.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace CaldaBex
{
	public class MyDBContext : DbContext
	{
		public DbSet<ExamFile> ExamFile { get; set; }

		public DbSet<SessionExam> SessionExam { get; set; }

		public DbSet<MainOption> MainOption { get; set; }

		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
			// Every new context builds the same path, so all contexts in the program read and
			// write one shared database file.
			string database_path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalmeVel\\MainDB.db");
			optionsBuilder.UseSqlite("Data Source=" + database_path + ";");
		}

		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			modelBuilder.Entity<ExamFile>().ToTable("ExamFile");
			modelBuilder.Entity<SessionExam>().ToTable("SessionExam");
			modelBuilder.Entity<MainOption>().ToTable("MainOption");
		}
	}
}
