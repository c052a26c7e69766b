using System;
using System.Collections.Generic;

namespace AjaxSecurity.InstallReport
{
    /// <summary>
    /// What the driver found while installing: one checklist step a stage (ids are the names in
    /// ReportMetaData), followed by the errors that were met.
    /// </summary>
    public class InstallationReport
    {
        // Step ids are kept out of the JSON; the steps themselves are in Steps.
        private readonly Dictionary<string, ChecklistStep> _stepsById = new Dictionary<string, ChecklistStep>();

        public string ProductId { get; set; }

        public SystemInfo ProgramSystemInfo { get; set; }

        public DateTime InstallationDate { get; set; }

        public List<InstallationStep> Steps { get; set; } = new List<InstallationStep>();

        /// <summary>
        /// Adds a checklist step that has not yet succeeded. A second step with the same id takes
        /// over the id.
        /// </summary>
        public void AddStep(string id, string name, string notes)
        {
            var step = new ChecklistStep { Title = name, Notes = notes };
            _stepsById[id] = step;
            Steps.Add(step);
        }

        /// <summary>
        /// Adds an item to the step with this id; an id with no step is ignored.
        /// </summary>
        public void UpdateStepAdd(string id, ChecklistItem item)
        {
            ChecklistStep step;
            if (_stepsById.TryGetValue(id, out step))
            {
                step.Items.Add(item);
            }
        }

        /// <summary>
        /// Marks the step with this id successful; an id with no step is ignored.
        /// </summary>
        public void UpdateStepSuccesful(string id)
        {
            ChecklistStep step;
            if (_stepsById.TryGetValue(id, out step))
            {
                step.Successful = true;
            }
        }

        public void AddError(ErrorStep error)
        {
            Steps.Add(error);
        }

        /// <summary>
        /// Empties the steps and errors for a rebuild; product and system info stay.
        /// </summary>
        public void Clean()
        {
            _stepsById.Clear();
            Steps = new List<InstallationStep>();
        }
    }

    /// <summary>
    /// The report written on each CMS connect or disconnect; _state is true for a connect.
    /// </summary>
    public class ConnectionReport : InstallationReport
    {
        public bool _state;

        public ConnectionReport(bool state)
        {
            _state = state;
        }
    }
}
