using System.Web;
using System.Windows.Forms;
using System.Management;
using System.ServiceProcess;
using System.Security;
using System.Web.Services;
using System.Data.SqlClient;
using Microsoft.JScript;
