// Namespaces that files import (using) but whose types are not part of this app.
// DordaliaServiсeModels is spelled with a Cyrillic с (U+0441), as its using is.
namespace FocusBox.Services { }
namespace FocusBox.Services.ZbbService { }
namespace FocusBox.Model { }
namespace FocusBox.Model.Base { }
namespace FocusBox.Model.DordaliaClientModels { }
namespace FocusBox.Model.DordaliaServiсeModels { }
namespace FocusBox.Controls.Timers { }
namespace FocusBox.Controls.Chunks { }
namespace FocusBox.Data.Helpers { }
namespace FocusBox.Data.ManualData { }
namespace FocusBox.Variables { }
namespace FocusBox.Client { }
namespace FocusBox.ViewModels { }
namespace FocusBox.Attributes { }
namespace FocusBox.Managers { }
namespace FocusBox.Properties { }
namespace FocusBox.Storage { }
namespace FocusBox.Web.Base { }
namespace FocusBox.Web.Exceptions { }
