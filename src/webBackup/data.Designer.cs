namespace PriviZo.Functions.WebBackup.webBackup {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void ExistNeedBackupCompletedEventHandler(object sender, ExistNeedBackupCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void ExistSuccessBackupCompletedEventHandler(object sender, ExistSuccessBackupCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void ExistCanBackupCompletedEventHandler(object sender, ExistCanBackupCompletedEventArgs e);
}
