/*
 * Members an export target provides: a registered type name, setup with PublishSettings, start and
 * end of a project, finalization, and a result Uri.
 */
using System;
using System.Windows.Controls;

namespace HelpBurnerApplication.Publishing
{
    public interface IExport
    {
        string RegisterExportType();
        bool Initialize(string exportType, PublishSettings settings);
        bool Finalize();

        Uri exportSuccessful();
        bool StartProject(Project project, Template template);
        bool EndProject();
    }
}
