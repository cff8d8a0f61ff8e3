// Compiled into the plug-in, not into the stand-ins. The plug-in imports these two namespaces of the
// composite library and the old Unity container: the served Unity package (5.x) names its namespace
// Unity instead, which the plug-in project imports globally, and nothing of the logging namespace is used.
namespace Microsoft.Practices.Unity { }
namespace Microsoft.Practices.Composite.Logging { }
