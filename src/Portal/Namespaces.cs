// Namespaces the controllers and managers import and take nothing from.
namespace Portal.Entities { }
namespace Portal.Handlers { }
namespace ManagmentLibrary { }
