/*
 * View models for the materials list page and the materials entry page. Each property stores its
 * value in a backing field through ViewModelBase.Set. Set then raises PropertyChanged with the
 * property's own name, which CallerMemberName supplies, so bound pickers and lists refresh. The
 * event fires on every assignment, even when the value is unchanged. Replacing a whole list raises
 * it too, while items added to or removed from an ObservableCollection are announced by that
 * collection itself.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ProjectHours.Services;

namespace ProjectHoursApp.Model
{
    /// <summary>
    /// Raises PropertyChanged so that the pickers bound to a view model follow it.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// propertyName defaults to the calling member's name: inside SelectedProject's setter it
        /// is "SelectedProject". Pass it explicitly only when calling Set from somewhere other than
        /// the property itself.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class MaterialsPageViewModel : ViewModelBase
    {
        private List<Project> projects;
        private Project selectedProject;
        private ObservableCollection<MaterialsEntry> materialEntries;
        private MaterialsEntry selectedMaterialsEntry;

        public List<Project> Projects { get => projects; set => Set(ref projects, value); }
        public Project SelectedProject { get => selectedProject; set => Set(ref selectedProject, value); }
        public ObservableCollection<MaterialsEntry> MaterialEntries { get => materialEntries; set => Set(ref materialEntries, value); }
        public MaterialsEntry SelectedMaterialsEntry { get => selectedMaterialsEntry; set => Set(ref selectedMaterialsEntry, value); }
    }

    public class MaterialsEntryPageViewModel : ViewModelBase
    {
        private Project selectedProject;
        private MaterialsEntry materialEntry;
        private List<MaterialUnit> materials;
        private MaterialUnit selectedMaterial;

        public Project SelectedProject { get => selectedProject; set => Set(ref selectedProject, value); }
        public MaterialsEntry MaterialEntry { get => materialEntry; set => Set(ref materialEntry, value); }
        public List<MaterialUnit> Materials { get => materials; set => Set(ref materials, value); }
        public MaterialUnit SelectedMaterial { get => selectedMaterial; set => Set(ref selectedMaterial, value); }
    }
}
