/*
 * Keeps the list of open projects and the current project, and reports every change through the
 * single OnProjectManagerEvent. Each raised event is marked AFTER and carries an action type, the
 * project and its path. Project paths and file paths are compared case-insensitively. Opening a
 * project runs OPEN, then AddProject, then SetCurProject in that order. SetCurProject does nothing
 * while the main form's debugger is debugging, so the current project cannot change during a debug
 * session.
 */
using System;
using System.Collections.Generic;
using IDE.Src;
using System.Windows.Forms;
namespace IDE
{
	public class ProjectManager
	{
		public Project CurProject
		{
			get;
			private set;
		}
		public List<Project> ProjectList
		{
			get;
			private set;
		}
		/// <summary>
		/// Handlers run synchronously inside the calling method, before it returns.
		/// </summary>
		public event EventHandler<IDEFileActionEventArgs> OnProjectManagerEvent;
		public ProjectManager()
		{
			this.ProjectList = new List<Project>();
		}
		/// <summary>
		/// The OPEN event fires before AddProject, so handlers see a project that is not yet in
		/// ProjectList. If the path is already open, it throws before opening or raising OPEN.
		/// </summary>
		public Project OpenProject(string path)
		{
			if (this.FindProject(path) != null)
			{
				throw new Exception(string.Format("项目[{0}]已经被打开", path));
			}
			Project project = new Project();
			// If Open throws, nothing has been added and no event has been raised.
			project.Open(path);
			project.OwnerManager = this;
			IDEFileActionEventArgs args = new IDEFileActionEventArgs();
			args.ActionType = IDEFileActionType.OPEN;
			args.Success = true;
			args.Project = project;
			args.ProjectPath = path;
			args.ActionCycle = IDEActionCycle.AFTER;
			if (this.OnProjectManagerEvent != null)
			{
				this.OnProjectManagerEvent(this, args);
			}
			// AddProject checks for duplicates again, raises ADD_PROJECT, and then makes this
			// project current.
			this.AddProject(project);
			return project;
		}
		/// <summary>
		/// Returns the first match or null. A null path throws.
		/// </summary>
		public Project FindProject(string path)
		{
			for (int i = 0; i < this.ProjectList.Count; i++)
			{
				if (this.ProjectList[i].ProjectPath.ToLower() == path.ToLower())
				{
					return this.ProjectList[i];
				}
			}
			return null;
		}
		/// <summary>
		/// This either returns true or throws on a duplicate path.
		/// </summary>
		public bool AddProject(Project project)
		{
			if (this.FindProject(project.ProjectPath) != null)
			{
				throw new Exception(string.Format("项目[{0}]已经被打开", project.ProjectPath));
			}
			project.OwnerManager = this;
			this.ProjectList.Add(project);
			IDEFileActionEventArgs args = new IDEFileActionEventArgs();
			args.ActionType = IDEFileActionType.ADD_PROJECT;
			args.Success = true;
			args.Project = project;
			args.ProjectPath = project.ProjectPath;
			args.ActionCycle = IDEActionCycle.AFTER;
			if (this.OnProjectManagerEvent != null)
			{
				this.OnProjectManagerEvent(this, args);
			}
			this.SetCurProject(project.ProjectPath);
			return true;
		}
		public bool CloseProject(Project project)
		{
			// If Close returns false, the project stays in the list and no event is raised.
			if (project.Close())
			{
				this.ProjectList.Remove(project);
				IDEFileActionEventArgs args = new IDEFileActionEventArgs();
				args.ActionType = IDEFileActionType.CLOSE_PROJECT;
				args.Success = true;
				args.Project = project;
				args.ProjectPath = project.ProjectPath;
				args.ActionCycle = IDEActionCycle.AFTER;
				if (this.OnProjectManagerEvent != null)
				{
					this.OnProjectManagerEvent(this, args);
				}
				// When the current project is no longer open, the last of the others becomes
				// current, or none when no project is left.
				if (!this.ProjectList.Contains(this.CurProject))
				{
					this.SetCurProject(this.ProjectList.Count > 0 ? this.ProjectList[this.ProjectList.Count - 1] : null);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// An unknown path returns false without closing anything.
		/// </summary>
		public bool CloseProject(string prjPath)
		{
			Project project = this.FindProject(prjPath);
			return project != null && this.CloseProject(project);
		}
		public bool AddFile(Project prj, string filePath, FileManager fm = null)
		{
			bool added = false;
			if (prj != null && filePath != null)
			{
				// An event is raised only when the project reports that the file was added. Files
				// then holds that single path.
				added = prj.AddFile(filePath, fm);
				if (added)
				{
					IDEFileActionEventArgs args = new IDEFileActionEventArgs();
					args.ActionType = IDEFileActionType.ADD_FILE;
					args.Success = true;
					args.Project = prj;
					args.ProjectPath = prj.ProjectPath;
					args.ActionCycle = IDEActionCycle.AFTER;
					args.Files = new List<string>();
					args.Files.Add(filePath);
					if (this.OnProjectManagerEvent != null)
					{
						this.OnProjectManagerEvent(this, args);
					}
				}
			}
			return added;
		}
		public bool RemoveFile(Project prj, string filePath, FileManager fm = null)
		{
			bool removed = false;
			if (prj != null && filePath != null)
			{
				// Unlike ADD_FILE, the REMOVE_FILE event leaves Files unset.
				removed = prj.RemoveFile(filePath, fm);
				if (removed)
				{
					IDEFileActionEventArgs args = new IDEFileActionEventArgs();
					args.ActionType = IDEFileActionType.REMOVE_FILE;
					args.Success = true;
					args.Project = prj;
					args.ProjectPath = prj.ProjectPath;
					args.ActionCycle = IDEActionCycle.AFTER;
					if (this.OnProjectManagerEvent != null)
					{
						this.OnProjectManagerEvent(this, args);
					}
				}
			}
			return removed;
		}
		public bool RemoveAllFile(Project prj)
		{
			bool removed = false;
			List<IDEDocument> list = null;
			if (prj != null)
			{
				// REMOVE_ALL is raised only when at least one document was removed. Files lists
				// the paths of the removed documents.
				list = prj.RemoveAllFile(null, null);
				if (list.Count > 0)
				{
					removed = true;
				}
				if (removed)
				{
					IDEFileActionEventArgs args = new IDEFileActionEventArgs();
					args.ActionType = IDEFileActionType.REMOVE_ALL;
					args.Success = true;
					args.Project = prj;
					args.ProjectPath = prj.ProjectPath;
					args.ActionCycle = IDEActionCycle.AFTER;
					args.Files = new List<string>();
					for (int i = 0; i < list.Count; i++)
					{
						args.Files.Add(list[i].Path);
					}
					if (this.OnProjectManagerEvent != null)
					{
						this.OnProjectManagerEvent(this, args);
					}
				}
			}
			return removed;
		}
		public bool RemoveFolder(Project prj, FileManager fm)
		{
			bool result = false;
			List<IDEDocument> list = null;
			if (prj != null)
			{
				// The REMOVE_FOLDER event is raised even when the returned list is empty.
				list = prj.RemoveAllFile(fm, null);
				IDEFileActionEventArgs args = new IDEFileActionEventArgs();
				args.ActionType = IDEFileActionType.REMOVE_FOLDER;
				args.Success = true;
				args.Project = prj;
				args.ProjectPath = prj.ProjectPath;
				args.ActionCycle = IDEActionCycle.AFTER;
				args.Files = new List<string>();
				for (int i = 0; i < list.Count; i++)
				{
					args.Files.Add(list[i].Path);
				}
				if (this.OnProjectManagerEvent != null)
				{
					this.OnProjectManagerEvent(this, args);
				}
			}
			return result;
		}
		public void SetCurProject(string prjPath)
		{
			Project prj = this.FindProject(prjPath);
			this.SetCurProject(prj);
		}
		/// <summary>
		/// A null prj is allowed and clears the current project, with a null ProjectPath in the
		/// event. While debugging, neither CurProject nor the event changes.
		/// </summary>
		public void SetCurProject(Project prj)
		{
			if (Program.mainForm.Debuger != null && Program.mainForm.Debuger.Debugging)
			{
				return;
			}
			this.CurProject = prj;
			IDEFileActionEventArgs args = new IDEFileActionEventArgs();
			args.ActionType = IDEFileActionType.ACTIVE_PROJECT_CHANGED;
			args.Success = true;
			args.Project = prj;
			args.ProjectPath = prj != null ? prj.ProjectPath : null;
			args.ActionCycle = IDEActionCycle.AFTER;
			if (this.OnProjectManagerEvent != null)
			{
				this.OnProjectManagerEvent(this, args);
			}
		}
		/// <summary>
		/// Param carries the change flag to handlers. A null prj raises nothing.
		/// </summary>
		public void ProjectChanged(Project prj, bool change)
		{
			if (prj != null)
			{
				IDEFileActionEventArgs args = new IDEFileActionEventArgs();
				args.ActionType = IDEFileActionType.PROJECT_CHANGED;
				args.Success = true;
				args.Project = prj;
				args.ProjectPath = prj.ProjectPath;
				args.ActionCycle = IDEActionCycle.AFTER;
				args.Param = change;
				if (this.OnProjectManagerEvent != null)
				{
					this.OnProjectManagerEvent(this, args);
				}
			}
		}
		/// <summary>
		/// Scans every file of every project in list order, so if a file belongs to several
		/// projects, the earliest one is returned. A null filePath throws.
		/// </summary>
		public Project GetProjectByFilePath(string filePath)
		{
			for (int i = 0; i < this.ProjectList.Count; i++)
			{
				List<IDEDocument> files = this.ProjectList[i].GetFiles(null, null, null);
				for (int j = 0; j < files.Count; j++)
				{
					if (filePath.ToLower() == files[j].Path.ToLower())
					{
						return this.ProjectList[i];
					}
				}
			}
			return null;
		}
	}
}
