using System;
using System.Collections.Generic;
using IDE.Src;
using System.Windows.Forms;
namespace IDE
{
	/// <summary>
	/// Tracks open projects, raises OnProjectManagerEvent after each change, and holds the current
	/// project.
	/// </summary>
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
			project.Open(path);
			project.OwnerManager = this;
			IDEFileActionEventArgs iDEFileActionEventArgs = new IDEFileActionEventArgs();
			iDEFileActionEventArgs.ActionType = IDEFileActionType.OPEN;
			iDEFileActionEventArgs.Success = true;
			iDEFileActionEventArgs.Project = project;
			iDEFileActionEventArgs.ProjectPath = path;
			iDEFileActionEventArgs.ActionCycle = IDEActionCycle.AFTER;
			if (this.OnProjectManagerEvent != null)
			{
				this.OnProjectManagerEvent(this, iDEFileActionEventArgs);
			}
			this.AddProject(project);
			return project;
		}
		/// <summary>
		/// Paths are compared with ToLower, so a match ignores case only; equivalent paths spelled
		/// differently do not match.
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
		/// Throws on a duplicate path, never returns false, and makes the added project current.
		/// </summary>
		public bool AddProject(Project project)
		{
			if (this.FindProject(project.ProjectPath) != null)
			{
				throw new Exception(string.Format("项目[{0}]已经被打开", project.ProjectPath));
			}
			project.OwnerManager = this;
			this.ProjectList.Add(project);
			IDEFileActionEventArgs iDEFileActionEventArgs = new IDEFileActionEventArgs();
			iDEFileActionEventArgs.ActionType = IDEFileActionType.ADD_PROJECT;
			iDEFileActionEventArgs.Success = true;
			iDEFileActionEventArgs.Project = project;
			iDEFileActionEventArgs.ProjectPath = project.ProjectPath;
			iDEFileActionEventArgs.ActionCycle = IDEActionCycle.AFTER;
			if (this.OnProjectManagerEvent != null)
			{
				this.OnProjectManagerEvent(this, iDEFileActionEventArgs);
			}
			this.SetCurProject(project.ProjectPath);
			return true;
		}
		public bool CloseProject(Project project)
		{
			if (project.Close())
			{
				this.ProjectList.Remove(project);
				IDEFileActionEventArgs iDEFileActionEventArgs = new IDEFileActionEventArgs();
				iDEFileActionEventArgs.ActionType = IDEFileActionType.CLOSE_PROJECT;
				iDEFileActionEventArgs.Success = true;
				iDEFileActionEventArgs.Project = project;
				iDEFileActionEventArgs.ProjectPath = project.ProjectPath;
				iDEFileActionEventArgs.ActionCycle = IDEActionCycle.AFTER;
				if (this.OnProjectManagerEvent != null)
				{
					this.OnProjectManagerEvent(this, iDEFileActionEventArgs);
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
		public bool CloseProject(string prjPath)
		{
			Project project = this.FindProject(prjPath);
			return project != null && this.CloseProject(project);
		}
		public bool AddFile(Project prj, string filePath, FileManager fm = null)
		{
			bool flag = false;
			if (prj != null && filePath != null)
			{
				flag = prj.AddFile(filePath, fm);
				if (flag)
				{
					IDEFileActionEventArgs iDEFileActionEventArgs = new IDEFileActionEventArgs();
					iDEFileActionEventArgs.ActionType = IDEFileActionType.ADD_FILE;
					iDEFileActionEventArgs.Success = true;
					iDEFileActionEventArgs.Project = prj;
					iDEFileActionEventArgs.ProjectPath = prj.ProjectPath;
					iDEFileActionEventArgs.ActionCycle = IDEActionCycle.AFTER;
					iDEFileActionEventArgs.Files = new List<string>();
					iDEFileActionEventArgs.Files.Add(filePath);
					if (this.OnProjectManagerEvent != null)
					{
						this.OnProjectManagerEvent(this, iDEFileActionEventArgs);
					}
				}
			}
			return flag;
		}
		public bool RemoveFile(Project prj, string filePath, FileManager fm = null)
		{
			bool flag = false;
			if (prj != null && filePath != null)
			{
				flag = prj.RemoveFile(filePath, fm);
				if (flag)
				{
					IDEFileActionEventArgs iDEFileActionEventArgs = new IDEFileActionEventArgs();
					iDEFileActionEventArgs.ActionType = IDEFileActionType.REMOVE_FILE;
					iDEFileActionEventArgs.Success = true;
					iDEFileActionEventArgs.Project = prj;
					iDEFileActionEventArgs.ProjectPath = prj.ProjectPath;
					iDEFileActionEventArgs.ActionCycle = IDEActionCycle.AFTER;
					if (this.OnProjectManagerEvent != null)
					{
						this.OnProjectManagerEvent(this, iDEFileActionEventArgs);
					}
				}
			}
			return flag;
		}
		public bool RemoveAllFile(Project prj)
		{
			bool flag = false;
			List<IDEDocument> list = null;
			if (prj != null)
			{
				list = prj.RemoveAllFile(null, null);
				if (list.Count > 0)
				{
					flag = true;
				}
				if (flag)
				{
					IDEFileActionEventArgs iDEFileActionEventArgs = new IDEFileActionEventArgs();
					iDEFileActionEventArgs.ActionType = IDEFileActionType.REMOVE_ALL;
					iDEFileActionEventArgs.Success = true;
					iDEFileActionEventArgs.Project = prj;
					iDEFileActionEventArgs.ProjectPath = prj.ProjectPath;
					iDEFileActionEventArgs.ActionCycle = IDEActionCycle.AFTER;
					iDEFileActionEventArgs.Files = new List<string>();
					for (int i = 0; i < list.Count; i++)
					{
						iDEFileActionEventArgs.Files.Add(list[i].Path);
					}
					if (this.OnProjectManagerEvent != null)
					{
						this.OnProjectManagerEvent(this, iDEFileActionEventArgs);
					}
				}
			}
			return flag;
		}
		/// <summary>
		/// Always returns false, even after the REMOVE_FOLDER event is raised.
		/// </summary>
		public bool RemoveFolder(Project prj, FileManager fm)
		{
			bool flag = false;
			List<IDEDocument> list = null;
			if (prj != null)
			{
				list = prj.RemoveAllFile(fm, null);
				IDEFileActionEventArgs iDEFileActionEventArgs = new IDEFileActionEventArgs();
				iDEFileActionEventArgs.ActionType = IDEFileActionType.REMOVE_FOLDER;
				iDEFileActionEventArgs.Success = true;
				iDEFileActionEventArgs.Project = prj;
				iDEFileActionEventArgs.ProjectPath = prj.ProjectPath;
				iDEFileActionEventArgs.ActionCycle = IDEActionCycle.AFTER;
				iDEFileActionEventArgs.Files = new List<string>();
				for (int i = 0; i < list.Count; i++)
				{
					iDEFileActionEventArgs.Files.Add(list[i].Path);
				}
				if (this.OnProjectManagerEvent != null)
				{
					this.OnProjectManagerEvent(this, iDEFileActionEventArgs);
				}
			}
			return flag;
		}
		public void SetCurProject(string prjPath)
		{
			Project prj = this.FindProject(prjPath);
			this.SetCurProject(prj);
		}
		/// <summary>
		/// While the debugger is running, the current project cannot change; the request is
		/// ignored.
		/// </summary>
		public void SetCurProject(Project prj)
		{
			if (Program.mainForm.Debuger != null && Program.mainForm.Debuger.Debugging)
			{
				return;
			}
			this.CurProject = prj;
			IDEFileActionEventArgs iDEFileActionEventArgs = new IDEFileActionEventArgs();
			iDEFileActionEventArgs.ActionType = IDEFileActionType.ACTIVE_PROJECT_CHANGED;
			iDEFileActionEventArgs.Success = true;
			iDEFileActionEventArgs.Project = prj;
			iDEFileActionEventArgs.ProjectPath = prj != null ? prj.ProjectPath : null;
			iDEFileActionEventArgs.ActionCycle = IDEActionCycle.AFTER;
			if (this.OnProjectManagerEvent != null)
			{
				this.OnProjectManagerEvent(this, iDEFileActionEventArgs);
			}
		}
		public void ProjectChanged(Project prj, bool change)
		{
			if (prj != null)
			{
				IDEFileActionEventArgs iDEFileActionEventArgs = new IDEFileActionEventArgs();
				iDEFileActionEventArgs.ActionType = IDEFileActionType.PROJECT_CHANGED;
				iDEFileActionEventArgs.Success = true;
				iDEFileActionEventArgs.Project = prj;
				iDEFileActionEventArgs.ProjectPath = prj.ProjectPath;
				iDEFileActionEventArgs.ActionCycle = IDEActionCycle.AFTER;
				iDEFileActionEventArgs.Param = change;
				if (this.OnProjectManagerEvent != null)
				{
					this.OnProjectManagerEvent(this, iDEFileActionEventArgs);
				}
			}
		}
		/// <summary>
		/// Searches the files of every open project, using the same case-insensitive comparison as
		/// FindProject.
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
