/*
 * Backs a window that edits a list of server entries stored one per line in a fixed ini file. The
 * constructor loads the file into ServerIds and then builds the commands. Add, delete and move
 * change the collection, refresh command availability and then execute SaveFileCommand, which
 * rewrites the whole file and shows a saved status. The auto-start flag is read from and written
 * straight to the user settings.
 */
using Concept.Properties;
using Concept.TORROREX.Command;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Concept.TORROREX
{
  /// <summary>
  /// View model behind TorrorexWindow. It edits the server list read from TORROREX.ini and writes the file
  /// back after every add, delete and move.
  /// </summary>
  public class TorrorexManagerViewModel : INotifyPropertyChanged
  {
    #region Properties

    /// <summary>
    /// Settings are saved only on an actual change, so setting the same value does nothing.
    /// </summary>
    public bool IsAutoStart
    {
      get => Settings.Default.AutoStart;
      set
      {
        if (Settings.Default.AutoStart != value)
        {
          Settings.Default.AutoStart = value; Settings.Default.Save();
          OnPropertyChanged(nameof(IsAutoStart));
        }
      }
    }

    /// <summary>
    /// Удобный список для отображения
    /// </summary>
    public ObservableCollection<ServerId> ServerIds { get; } = new ObservableCollection<ServerId>();

    private ServerId _selectedServerId;
    /// <summary>
    /// Выбранный IP сервера
    /// </summary>
    public ServerId SelectedServerId
    {
      get => _selectedServerId;
      // Availability is raised on every set, even with the same value, because both move commands
      // depend on the selection's index.
      set
      {
        _selectedServerId = value;
        OnPropertyChanged(nameof(SelectedServerId));
        RaiseCanExecuteChanged();
      }
    }

    private string _newServerIp;
    /// <summary>
    /// Новый IP сервера
    /// </summary>
    public string NewServerIp
    {
      get => _newServerIp;
      set
      {
        // Only Add depends on this text, so only its availability is refreshed.
        if (_newServerIp != value)
        {
          _newServerIp = value;
          OnPropertyChanged(nameof(NewServerIp));

          (AddServerCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }
      }
    }

    /// <summary>
    /// Stays hidden until a save sets it to visible. The move actions hide it again before they
    /// save.
    /// </summary>
    private Visibility _isVisibility = Visibility.Hidden;
    public Visibility IsVisibility
    {
      get => _isVisibility;
      set
      {
        if (_isVisibility != value)
        {
          _isVisibility = value;
          OnPropertyChanged(nameof(IsVisibility));
        }
      }
    }

    public ICommand AddServerCommand { get; }
    public ICommand DeleteServerCommand { get; }
    public ICommand MoveUpCommand { get; }
    public ICommand MoveDownCommand { get; }
    public ICommand LoadFileCommand { get; }
    public ICommand SaveFileCommand { get; }
    public ICommand CloseCommand { get; }


    private string _status;
    public string Status
    {
      get => _status;
      set
      {
        _status = value;
        OnPropertyChanged(nameof(Status));
      }
    }
    #endregion

    /// <summary>
    /// Loading and saving both use this absolute path. A missing file gives an empty list.
    /// </summary>
    readonly string filePath = @"C:\ProgramData\Autodesk\Revit Server 2021\Config\TORROREX.ini";
    public TorrorexManagerViewModel()
    {
      // LoadFile runs while every command is still null, so its RaiseCanExecuteChanged call has no
      // effect. Availability is read when the controls bind.
      IsVisibility = Visibility.Hidden;
      LoadFile();

      MoveUpCommand = new RelayCommand(MoveUp, CanMoveUp);
      MoveDownCommand = new RelayCommand(MoveDown, CanMoveDown);
      SaveFileCommand = new RelayCommand(SaveFile, CanSaveFile);

      AddServerCommand = new RelayCommand(AddServer, CanAddServer);
      // Delete has no can-execute check, and DeleteServer ignores null or unknown servers itself.
      // RaiseCanExecuteChanged only casts to the parameterless type, so it never refreshes this
      // command.
      DeleteServerCommand = new RelayCommand<ServerId>(DeleteServer);
    }

    #region Functions

    private bool CanAddServer() => !string.IsNullOrWhiteSpace(NewServerIp);
    private void AddServer()
    {
      string trimmedIp = NewServerIp.Trim();

      // Проверяем, нет ли такого IP
      if (ServerIds.Any(s => s.Id == trimmedIp))
      {
        MessageBox.Show($"Сервер с IP {trimmedIp} уже есть в списке.",
                        "Внимание", MessageBoxButton.OK, MessageBoxImage.Information);
        return;
      }

      // New servers go to the top of the list and become selected.
      ServerIds.Insert(0, new ServerId() { Id = trimmedIp });

      SelectedServerId = ServerIds.FirstOrDefault();
      // Clearing the text disables Add through the NewServerIp setter.
      NewServerIp = string.Empty;

      RaiseCanExecuteChanged();
      // Execute does not consult CanSaveFile, but here the list has at least one entry.
      SaveFileCommand.Execute(null);
    }

    /// <summary>
    /// Удаляет указанный сервер из списка.
    /// </summary>
    private void DeleteServer(ServerId server)
    {
      // A server that is not in the list is ignored, but the file is still saved below.
      if (server is not null && ServerIds.Contains(server))
      {
        ServerIds.Remove(server);

        if (SelectedServerId == server) //Сбрасываем SelectedServerId, если он был удалён
          SelectedServerId = ServerIds.FirstOrDefault();

        RaiseCanExecuteChanged();
      }
      // This runs even when nothing was removed. After the last server is removed it writes an
      // empty file, because Execute bypasses CanSaveFile.
      SaveFileCommand.Execute(null);
    }

    /// <summary>
    /// Метод "Поднять IP сервера"
    /// </summary>
    private void MoveUp()
    {
      IsVisibility = Visibility.Hidden;
      Status = "";

      // With no selection, the early return skips the save as well.
      if (SelectedServerId is null) return;

      int index = ServerIds.IndexOf(SelectedServerId);
      // At the top the index is 0, so nothing moves but the file is still saved. From index 2 the
      // item moves to 1.
      if (index > 0)
      {
        ServerIds.Move(index, index - 1);
        // Reassigning the selection re-raises availability, since the item's index has changed.
        SelectedServerId = ServerIds[index - 1];
      }
      SaveFileCommand.Execute(null);
    }

    /// <summary>
    /// Возможность выполнить метод "Поднять IP сервера"
    /// </summary>
    private bool CanMoveUp()
    {
      return SelectedServerId is not null && ServerIds.IndexOf(SelectedServerId) > 0;
    }

    /// <summary>
    /// Метод "Опустить IP сервера"
    /// </summary>
    private void MoveDown()
    {
      IsVisibility = Visibility.Hidden;
      Status = "";

      if (SelectedServerId is null) return;

      int index = ServerIds.IndexOf(SelectedServerId);
      // At the last position nothing moves. With 3 entries, index 2 fails the check 2 < 2.
      if (index < ServerIds.Count - 1)
      {
        ServerIds.Move(index, index + 1);
        SelectedServerId = ServerIds[index + 1];
      }
      SaveFileCommand.Execute(null);
    }

    /// <summary>
    /// Возможность выполнить метод "Опустить IP сервера"
    /// </summary>
    private bool CanMoveDown()
    {
      return SelectedServerId is not null && ServerIds.IndexOf(SelectedServerId) < ServerIds.Count - 1;
    }

    /// <summary>
    /// Метод загрузки TORROREX.ini
    /// </summary>
    private void LoadFile()
    {
      // Clearing first means a reload replaces the list rather than appending to it.
      ServerIds.Clear();

      if (File.Exists(filePath))
      {
        var lines = File.ReadAllLines(filePath);
        foreach (var line in lines)
        {
          // Blank lines are dropped. Other lines are stored trimmed, as AddServer stores them.
          if (!string.IsNullOrWhiteSpace(line)) ServerIds.Add(new ServerId() { Id = line.Trim() });
        }
      }
      RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Метод "Сохранить файл"
    /// </summary>
    private void SaveFile()
    {
      // Overwrites the whole file with one entry per line in list order. IO errors are not caught
      // here and reach the caller.
      File.WriteAllLines(filePath, ServerIds.Select(s => s.Id));
      Status = "Файл сохранен";
      IsVisibility = Visibility.Visible;
    }

    /// <summary>
    /// Возможность выполнить метод "Сохранить файл"
    /// </summary>
    private bool CanSaveFile()
    {
      // This only governs the command's CanExecute. The internal callers execute the command
      // directly.
      return ServerIds.Count > 0;
    }

    /// <summary>
    /// Метод обновления состояний доступности команд
    /// </summary>
    private void RaiseCanExecuteChanged()
    {
      (MoveUpCommand as RelayCommand)?.RaiseCanExecuteChanged();
      (MoveDownCommand as RelayCommand)?.RaiseCanExecuteChanged();
      (SaveFileCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }

    #endregion
    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Every caller here passes nameof explicitly, so CallerMemberName is not relied on.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string name = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    #endregion
  }
}
