/*
 * Loads product-graph plug-in assemblies by name from a directory, or fetches a finished graph
 * from a remote service. GetInfo and Invoke both form the file as directory + name + ".DLL" and
 * the type as name.name, and attach a directory-based resolve handler while loading. They accept
 * only types whose direct base is Library.ProdGraph, then either read its VNum, Comment and Info
 * fields or set RPath and call DoGraph by reflection, rethrowing any recorded failure with the
 * method name prefixed. Service builds an XML request signed with an MD5 hash, sends it through a
 * proxy-supplied manager and loads the base64 file in the reply into a Graph. ProdGraph is the
 * base plug-ins derive from.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Security.Cryptography;

namespace Library
{
    public class ProdGraphLoad
    {
        /// <summary>
        /// Serializes the packet from GetInfo with MarkupOut(false); any exception from GetInfo
        /// propagates unchanged.
        /// </summary>
        public static string GetInfoXML(string a_dir, string a_name)
        {
            Packet The_info;
            The_info = GetInfo(a_dir, a_name);
            return The_info.MarkupOut(false);
        }

        /// <summary>
        /// Paths are joined by plain concatenation, so a_dir must end with a separator: a_dir
        /// "C:\Graphs\" and a_name "Tax" give file "C:\Graphs\Tax.DLL" and class "Tax.Tax". The
        /// result holds VNum and Comment entries plus everything imported from the plug-in's Info
        /// packet.
        /// </summary>
        public static Packet GetInfo(string a_dir, string a_name)
        {
            Packet AnswerInfo;
            string The_error;
		    Assembly TheAssembly;
		    Type TheType;
		    FieldInfo TheVersion;
		    FieldInfo TheComment;
            FieldInfo TheInfo;
            object TheInstance;
            string TheVersionData;
            string TheCommentData;
            Packet TheInfoData;

            AnswerInfo = new Packet();

            The_error = string.Empty;

            string the_file;
            string the_class;
            the_file = a_dir + a_name + ".DLL";
            the_class = a_name + "." + a_name;

            // The handler is built on a_dir and attached before loading, so assemblies the plug-in
            // references can be found while its type is loaded and constructed.
            AssemblyResolve TheAssemblyResolve = new AssemblyResolve(a_dir);
            AppDomain.CurrentDomain.AssemblyResolve += TheAssemblyResolve.EventHandler;
            try
            {
                TheAssembly = AssemblyUtility.Get(the_file);
                TheType = TheAssembly.GetType(the_class);
                if (TheType == null)
                {
                    The_error = "Cannot find class \"" + a_name + "\" in file \"" + the_file + "\"";
                }
                else
                {
                    // Only the immediate base type is compared, by full name, so a class deriving
                    // from an intermediate subclass of ProdGraph is rejected.
                    if (TheType.BaseType.FullName == "Library.ProdGraph") // make sure its ours!
                    {
                        // These names match ProdGraph's public fields, which GetField also finds
                        // when they are inherited, so a type passing the base check always yields
                        // them.
                        TheVersion = TheType.GetField("VNum");
                        TheComment = TheType.GetField("Comment");
                        TheInfo = TheType.GetField("Info");
                        try
                        {
                            // Values are read from a new instance made with the parameterless
                            // constructor, so the plug-in must set them there; GetBaseException
                            // unwraps the TargetInvocationException a failing constructor
                            // produces, giving its own message.
                            TheInstance = Activator.CreateInstance(TheType);
                            TheVersionData = (string)TheVersion.GetValue(TheInstance);
                            TheCommentData = (string)TheComment.GetValue(TheInstance);
                            TheInfoData = (Packet)TheInfo.GetValue(TheInstance);
                            AnswerInfo["VNum"] = TheVersionData;
                            AnswerInfo["Comment"] = TheCommentData;
                            AnswerInfo.Import(TheInfoData);
                        }
                        catch (Exception e)
                        {
                            The_error = "Cannot make class \"" + a_name + "\" {" + e.GetBaseException().Message + "}";
                        }
                    }
                    else
                    {
                        The_error = "Class \"" + a_name + "\" was not derived from Library.ProdGraph";
                    }
                }
            }
            catch (Exception e)
            {
                The_error = "Cannot load file \"" + the_file + "\" {" + e.GetBaseException().Message + "}";
            }
            // Every exception above is caught, so the handler is removed on both success and
            // failure paths before anything is thrown.
            AppDomain.CurrentDomain.AssemblyResolve -= TheAssemblyResolve.EventHandler;
            // An empty message means success; each failure path sets exactly one message.
            if (The_error.Length != 0)
            {
                throw new Exception("ProdGraphLoad.GetInfo - " + The_error);
            }

            return AnswerInfo;
        }

        /// <summary>
        /// Follows the same load and base-class checks as GetInfo, then sets RPath to a_dir on a
        /// new instance and calls its DoGraph with the given arguments.
        /// </summary>
        public static void Invoke(string a_dir, string a_name, ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
        {
            string The_error;
		    Assembly TheAssembly;
		    Type TheType;
		    FieldInfo TheVersion;
		    FieldInfo TheComment;
		    FieldInfo TheRPath;
            MethodInfo TheMethod;
            object TheInstance;
            object[] TheParameters;

            The_error = string.Empty;

            string the_file;
            string the_class;
            the_file = a_dir + a_name + ".DLL";
            the_class = a_name + "." + a_name;

            AssemblyResolve TheAssemblyResolve = new AssemblyResolve(a_dir);
            AppDomain.CurrentDomain.AssemblyResolve += TheAssemblyResolve.EventHandler;
            try
            {
                TheAssembly = AssemblyUtility.Get(the_file);
                TheType = TheAssembly.GetType(the_class);
                if (TheType == null)
                {
                    The_error = "Cannot find class \"" + a_name + "\" in file \"" + the_file + "\"";
                }
                else
                {
                    if (TheType.BaseType.FullName == "Library.ProdGraph") // make sure its ours!
                    {
                        TheVersion = TheType.GetField("VNum");
                        TheComment = TheType.GetField("Comment");
                        TheRPath = TheType.GetField("RPath");
                        // If the plug-in declares overloads named DoGraph, GetMethod throws
                        // AmbiguousMatchException, which lands in the outer catch and is reported
                        // as a load failure.
                        TheMethod = TheType.GetMethod("DoGraph");
                        try
                        {
                            TheInstance = Activator.CreateInstance(TheType);
                            // RPath is set before DoGraph runs so the plug-in sees the directory
                            // it was loaded from.
                            TheRPath.SetValue(TheInstance,a_dir);
                            try
                            {
                                // The array order must match DoGraph's parameter order exactly,
                                // since reflection binds by position.
                                TheParameters = new object[6];
                                TheParameters[0] = Profile;
                                TheParameters[1] = DataPerson;
                                TheParameters[2] = DataIn;
                                TheParameters[3] = DataOut;
                                TheParameters[4] = DataOption;
                                TheParameters[5] = TheGraph;
                                TheMethod.Invoke(TheInstance, TheParameters);
                            }
                            catch (Exception e)
                            {
                                // This message includes the plug-in's Comment and VNum read back
                                // from the instance, so a failing graph can be identified by
                                // version.
                                The_error = "Error in class \"" + a_name + "\" (" + TheComment.GetValue(TheInstance).ToString() + " Version " + TheVersion.GetValue(TheInstance).ToString() + ") {" + e.GetBaseException().Message + "}";
                            }
                        }
                        catch (Exception e)
                        {
                            The_error = "Cannot make class \"" + a_name + "\" {" + e.GetBaseException().Message + "}";
                        }
                    }
                    else
                    {
                        The_error = "Class \"" + a_name + "\" was not derived from Library.ProdGraph";
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike GetInfo, this uses e.Message rather than the innermost exception's
                // message.
                The_error = "Cannot load file \"" + the_file + "\" {" + e.Message + "}";
            }
            AppDomain.CurrentDomain.AssemblyResolve -= TheAssemblyResolve.EventHandler;
            if (The_error.Length != 0)
            {
                throw new Exception("ProdGraphLoad.Invoke - " + The_error);
            }
        }

        /// <summary>
        /// Converts the WPF window to a Form through UIThunk and delegates to the Form overload.
        /// </summary>
        public static void Service(Window owner, ProxySetup proxy_setup, string the_url, int the_timeout, string the_gate, string the_key, string the_product, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
        {
            Form parent;

            parent = UIThunk.WindowToForm(owner);
            Service(parent, proxy_setup, the_url, the_timeout, the_gate, the_key, the_product, DataPerson, DataIn, DataOut, DataOption, TheGraph);
        }

        public static void Service(Form owner, ProxySetup proxy_setup, string the_url, int the_timeout, string the_gate, string the_key, string the_product, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
        {
            try
            {
                string The_service;
                string The_command;
                string MarkupData;
                string TheCheck;
                XmlDocument ResultDOM;
                ManagerObj TheManager;
                string TheFile;
                XmlNodeList TheNodes;
                int TheCount;
                int TheIndex;
                byte[] TheContents;
                string TheName;
                FileStream TheStream;

                The_service = "Product";
                The_command = "ObjectGraph";

                // The request is a Data element with Gate, Service "Product", Command
                // "ObjectGraph" and a Parameter holding the product and the four packets, each
                // serialized with MarkupOut(false).
                MarkupData = "";
                MarkupData += "<Data>\r\n";
                MarkupData += "\t<Gate Data=\"" + the_gate + "\" />\r\n";
                MarkupData += "\t<Service Data=\"" + The_service + "\" />\r\n";
                MarkupData += "\t<Command Data=\"" + The_command + "\" />\r\n";
                MarkupData += "\t<Parameter>\r\n";
                MarkupData += "\t\t<Product Data=\"" + the_product + "\" />\r\n";
                MarkupData += "\t\t<Personal>\r\n";
                MarkupData += DataPerson.MarkupOut(false);
                MarkupData += "\t\t</Personal>\r\n";
                MarkupData += "\t\t<In>\r\n";
                MarkupData += DataIn.MarkupOut(false);
                MarkupData += "\t\t</In>\r\n";
                MarkupData += "\t\t<Out>\r\n";
                MarkupData += DataOut.MarkupOut(false);
                MarkupData += "\t\t</Out>\r\n";
                MarkupData += "\t\t<Option>\r\n";
                MarkupData += DataOption.MarkupOut(false);
                MarkupData += "\t\t</Option>\r\n";
                MarkupData += "\t</Parameter>\r\n";
                MarkupData += "</Data>\r\n";
                // Collapse runs before hashing, so the check is computed over exactly the string
                // that is sent; editing MarkupData after this point would make them disagree.
                MarkupData = MyXMLText.Collapse(MarkupData);
                // The key is appended before hashing and never sent itself; the check is base64 of
                // the MD5 of the UTF-8 bytes of markup plus key.
                TheCheck = Convert.ToBase64String((new MD5CryptoServiceProvider()).ComputeHash((new UTF8Encoding()).GetBytes(MarkupData + the_key)));

                ResultDOM = new XmlDocument();
                // The manager comes from the proxy setup and must get its parent, URL and timeout
                // before Service is called.
                TheManager = proxy_setup.GetManager();
                TheManager.Parent = owner;
                TheManager.Url = the_url;
                TheManager.Timeout = the_timeout;
                ResultDOM.LoadXml(TheManager.Service(MarkupData, TheCheck));
                // A reply carrying Data/Error becomes an exception whose message is that element's
                // Data attribute.
                if (ResultDOM["Data"]["Error"] != null)
                {
                    throw new Exception(ResultDOM["Data"]["Error"].GetAttribute("Data"));
                }
                else
                {
                    TheFile = string.Empty;
                    // The file content is the first text child of Data/File, as base64; other node
                    // types such as elements are skipped.
                    TheNodes = ResultDOM["Data"]["File"].ChildNodes;
                    TheCount = TheNodes.Count;
                    for (TheIndex = 0; TheIndex < TheCount; TheIndex++)
                    {
                        if (TheNodes[TheIndex].NodeType == XmlNodeType.Text)
                        {
                            TheFile = TheNodes[TheIndex].Value;
                            break;
                        }
                    }
                    TheContents = Convert.FromBase64String(TheFile);

                    // Graph.FileIn takes a path, so the decoded bytes are written to a temp file
                    // first; Reset clears the graph before loading and the file is deleted
                    // afterwards.
                    TheName = Path.GetTempFileName();
                    TheStream = new FileStream(TheName, FileMode.Create, FileAccess.Write);
                    TheStream.Write(TheContents, 0, TheContents.Length);
                    TheStream.Close();
                    TheGraph.Reset();
                    TheGraph.FileIn(TheName);
                    File.Delete(TheName);
                }
            }
            catch (Exception e)
            {
                // Every failure, including server errors and malformed replies, is rethrown with
                // this prefix, keeping only the message.
                throw new Exception("ProdGraphLoad.Service - " + e.Message);
            }
        }    
    }

    /// <summary>
    /// Plug-ins derive directly from this class and set VNum, Comment and Info in their
    /// constructors, since GetInfo reads them from a freshly built instance; RPath is filled in by
    /// Invoke.
    /// </summary>
    public abstract class ProdGraph
    {
        public string VNum;
        public string Comment;
        public Packet Info;
        public string RPath;
        
        /// <summary>
        /// Starting every field non-null lets GetInfo and Invoke's error message read them safely
        /// when a plug-in leaves them unset.
        /// </summary>
        public ProdGraph()
        {
            VNum = string.Empty;
            Comment = string.Empty;
            Info = new Packet();
            RPath = string.Empty;
        }

        /// <summary>
        /// The default draws nothing; Invoke calls it by reflection, so an override must keep this
        /// exact signature.
        /// </summary>
        public virtual void DoGraph(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph) {}
    }
}
