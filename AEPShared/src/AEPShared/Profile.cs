/*
 * Describes one profile: its id, activation, name and status, the task type with a settings object
 * for each task kind, a display colour, and the folder, filter, post-processing, notification and
 * email settings. Because the constructor creates every settings object and sets the status, a new
 * profile has these sub-objects ready, and JSON members missing on load keep these defaults.
 */
using System;
using System.Drawing;
using AEPShared.Classes;

namespace AEPShared
{
    public class Profile
    {
        public int Id { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// Still read by Profiles.ImportLastApplicationTime, which carries a newer value over into
        /// Status.LastApplicationTime.
        /// </summary>
        [Obsolete] public DateTime LastApplicationTime { get; set; }
        public ProfileStatus Status { get; set; }
        public DateTime CreationTime { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public Task.Types TaskType { get; set; }
        public TaskSaveAttachments TaskSaveAttachments { get; set; }
        public TaskSaveEmails TaskSaveEmails { get; set; }
        public TaskPrint TaskPrint { get; set; }
        public Color Color { get; set; }
        public bool ShowColor { get; set; }
        public FolderManager FolderManager { get; set; }
        public Filter Filter { get; set; }
        public PostProcessing PostProcessing { get; set; }
        public Notification Notification { get; set; }
        public EmailManager EmailManager { get; set; }

        public Profile()
        {
            Active = true;
            LastApplicationTime = DateTime.MinValue;
            Status = new ProfileStatus();
            // Stays at MinValue until Profiles.Add stamps the current time.
            CreationTime = DateTime.MinValue;
            Name = SharedGlobalStrings.NeuesProfil;
            FolderManager = new FolderManager();
            Filter = new Filter();
            PostProcessing = new PostProcessing();
            Notification = new Notification();
            EmailManager = new EmailManager();
            // All three task settings objects are created whatever TaskType is set to.
            TaskType = Task.Types.SaveAttachments;
            ShowColor = false;
            Color = Color.LightSkyBlue;
            TaskSaveAttachments = new TaskSaveAttachments();
            TaskSaveEmails = new TaskSaveEmails();
            TaskPrint = new TaskPrint();
        }
        public string GetTaskTypeAsString()
        {
            return Task.GetTaskTypeAsString(TaskType);
        }
    }
}
