/*
 * Backs a hamburger menu whose header toggles between two bodies: a server options view bound to
 * this model and a plain options view. Tapping the header runs HeaderClickedCommand, which flips
 * Selected; Selected swaps the arrow image and MenuBody together so they stay in step. The server
 * list and header label come from program-wide settings, at construction or when callers invoke
 * RefreshServerSource and SetServerHeader. UserImageBytes, DownArrow, MenuBody, Username,
 * ServerLabel and ServerItemsSource raise a change notification only when the value differs.
 */
using MineVik.Data.Security;
using MineVik.DataModel;
using MineVik.DataModel.Settings;
using MineVik.Utility;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace MineVik.MineVik.ViewModels {
    public class HamburgerMenuViewModel : BaseViewModel {
        private ObservableCollection<Server> server_items_source;

        private View menu_body;
        private View selected;
        private View unselected;

        private string username;
        private string serverLabel;

        private bool isSelected;
        private ImageSource downArrow;
        private byte[] user_image_bytes;

        public HamburgerMenuViewModel() {
            // Only the server view gets this model as its binding context; the plain options view
            // is left with whatever context it inherits.
            selected = new ServerMenuOptions();
            selected.BindingContext = this;
            unselected = new MenuOptions();
            // isSelected already defaults to false, so this assignment hits the equality guard and
            // changes nothing; the collapsed arrow and body are therefore set directly just below.
            Selected = false;
            Username = DataFactory.AuthenticatedUsername;
            // The string converts implicitly to a file-based ImageSource.
            DownArrow = "down_menuheader.png";
            MenuBody = unselected;
            GetEmployeeImage();
            ServerItemsSource = Program.GetAppSettings().Servers;

            HeaderClickedCommand = new Command(() => {
                Selected = !Selected;
            });
        }

        private void GetEmployeeImage() {
            ThreadPool.QueueUserWorkItem(() => {
            });
        }

        public ICommand HeaderClickedCommand { get; protected set; }
        public ICommand ServerClickedCommand { get; protected set; }

        public void SetServerHeader() {
            // If the current Server is null, reading Name throws.
            ServerLabel = Program.GetOcean().Server.Name;
        }

        public void RefreshServerSource() {
            // The setter compares by reference, so if settings hand back the same collection
            // instance no notification fires, and the view relies on the collection's own change
            // events.
            ServerItemsSource = Program.GetAppSettings().Servers;
        }

        public bool Selected { get { return isSelected; }

            protected set {
                if (isSelected != value) {

                    isSelected = value;

                    // Expanded shows the up arrow with the server view; collapsed shows the down
                    // arrow with the plain options.
                    if(isSelected) {
                        DownArrow = "up_menuheader.png";
                        MenuBody = selected;
                    } else {
                        DownArrow = "down_menuheader.png";
                        MenuBody = unselected;
                    }
                }
            }
        }

        public byte[] UserImageBytes { get { return user_image_bytes; }

            protected set {
                // Arrays compare by reference, so a new array with identical bytes still raises a
                // notification.
                if(user_image_bytes != value) {
                    user_image_bytes = value;
                    this.OnPropertyChanged("UserImageBytes");
                }
            }
        }

        public ImageSource DownArrow { get { return downArrow; } 

            protected set {
                if(downArrow != value) {
                    downArrow = value;
                    this.OnPropertyChanged("DownArrow");
                }
            }
        }

        public View MenuBody { get { return menu_body; }

            protected set {
                if(menu_body != value) {
                    menu_body = value;
                    this.OnPropertyChanged("MenuBody");
                }
            }
        }

        public string Username { get { return username; }

            protected set {
                if (username != value) {
                    username = value;
                    this.OnPropertyChanged("Username");
                }
            }
        }

        public string ServerLabel { get { return serverLabel; }

            protected set {
                if(serverLabel != value) {
                    serverLabel = value;
                    this.OnPropertyChanged("ServerLabel");
                }
            }
        }
        public ObservableCollection<Server> ServerItemsSource { get { return server_items_source; }

            protected set {
                if(server_items_source != value) {
                    server_items_source = value;
                    this.OnPropertyChanged("ServerItemsSource");
                }
            }
        }
    }
}
