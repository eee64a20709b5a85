/*
 * Loads a project package in the process that hosts this object and returns the project's errors
 * as an array, so a remote caller gets errors back instead of an exception.
 */
using System;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Production
{
    public sealed class IpcCommand : MarshalByRefObject
    {
        public IpcCommand()
        {
        }

        public Exception[] Parse(string packageFilePath, ProjectLoadOptions loadOptions)
        {
            TraceRangeCollection.Current.Trace((int)System.Diagnostics.TraceLevel.Info, "Start execute IpcCommand : Load command [file=" + packageFilePath + ", options=" + loadOptions);
            Project project = new Project();

            // make sure that build is valid
            loadOptions |= ProjectLoadOptions.RequiresValidation;

            try
            {
                project.Load(packageFilePath, loadOptions);
            }
            catch (Exception ex)
            {
                // A failure in Load joins the project's own errors, so it comes back in the array
                // rather than being thrown.
                project.Errors.Add(ex);
            }
            return project.Errors.ToArray();
        }
    }
}
