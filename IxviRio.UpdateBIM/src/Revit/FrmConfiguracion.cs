/*
 * Shows a settings dialog where the signed-in user picks an interface language and sees which
 * paying account their license belongs to. The constructor builds the controls and fills the
 * language list from the column names of the Translations table. It then sets translated captions,
 * and SetUsuario looks up the paying account with a SQL query and shows either the company name or
 * a no-license message. Clicking the user label signs out or runs that lookup again, and the
 * license button opens either a message dialog to the account contact or a web page. After the
 * dialog returns, the caller reads lengua and the public contact fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model;
namespace IxviRio.UpdateBIM.Revit
{
    public class FrmConfiguracion : Form
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;
        private List<RateMB> lstRateMB;
        private List<RateUsers> lstRateUsers;
        private readonly List<FacturacionContenido> lstFacturacionContenido;
        private readonly List<FacturacionUsuarios> lstFacturacionUsuarios;
        private Label label2;
        private Label lblUsuario;
        private Label lblIdioma;
        private ComboBox cmbIdiomas;
        private Button btnAceptar;
        private Label lblEmpresaPagaLicencia;
        private Label lblValorEmpresaParaLicencia;
        private Button btnEnviarMensajeAdministrador;
        private GroupBox groupBox1;
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        public RateMB rateMB { get => _rateMB; }
        public RateUsers rateUsers { get => _rateUsers; }
        public FacturacionContenido facturacionContenido { get => _facturacionContenido; }
        public FacturacionUsuarios facturacionUsuarios { get => _facturacionUsuarios; }
        private readonly RateMB _rateMB = null;
        private readonly RateUsers _rateUsers = null;
        private readonly FacturacionContenido _facturacionContenido = null;
        private readonly FacturacionUsuarios _facturacionUsuarios = null;
        /// <summary>
        /// Language name chosen in the combo, updated on each non-empty selection change and read
        /// by the caller after OK.
        /// </summary>
        public string lengua = string.Empty;
        private readonly bool calcularUsuarios = false;
        private readonly bool calcularMB = false;
        private readonly List<ManageManufacturer> manageManufacturers = new List<ManageManufacturer>();
        /// <summary>
        /// Filled by SetUsuario. The license button offers the message dialog only when
        /// nombreEmpresa and emailResponsable are both non-empty.
        /// </summary>
        public string emailUsuario = string.Empty;
        public string nombreEmpresa = string.Empty;
        public string emailResponsable = string.Empty;
        private IContainer components = null;
        private static string email = string.Empty;
        /// <summary>
        /// InitializeComponent must run first because every later step writes to its controls.
        /// SetLanguageInfo runs before SetUsuario because SetUsuario keeps or overwrites the
        /// license captions that SetLanguageInfo sets.
        /// </summary>
        public FrmConfiguracion()
        {
            InitializeComponent();
            email = AppCore.getUser();
            Text = Conversion.Idioma("Configuración");
            btnAceptar.Text = Conversion.Idioma("Aceptar");
            cargarCombo();
            Manage.Model.Repositories.cManageManufacturer.Select(out manageManufacturers);
            SetLanguageInfo();
            SetUsuario();
            lblIdioma.Focus();
        }
        /// <summary>
        /// For a user with a non-empty token, shows the license group and sets the user label to
        /// the email plus a sign-out caption; the " | " in that text is what lblUsuario_Click
        /// checks. Without a token the form is closed and the fields below get the unfilled
        /// DatosLicencia values, so they may be null.
        /// </summary>
        private void SetUsuario()
        {
            DatosLicencia datosLicenciaPagador = new DatosLicencia();
            User usuario = User.Instance;
            if (usuario != null && !string.IsNullOrEmpty(usuario.token))
            {
                // The returned object is the same one written to the out parameter, so this
                // assignment keeps the filled result.
                datosLicenciaPagador = ObtenerDatosPagador(usuario, out datosLicenciaPagador);
                lblUsuario.Text = usuario.email + " | " + Conversion.Idioma("Cerrar Sesión");
                lblEmpresaPagaLicencia.Visible = true;
                lblValorEmpresaParaLicencia.Visible = true;
                btnEnviarMensajeAdministrador.Visible = true;
                groupBox1.Visible = true;
                if (!string.IsNullOrEmpty(datosLicenciaPagador.Empresa))
                {
                    lblValorEmpresaParaLicencia.Text = datosLicenciaPagador.Empresa;
                    lblEmpresaPagaLicencia.Text = Conversion.Idioma("Licencia Asociada a") + ": ";
                    btnEnviarMensajeAdministrador.Text = Conversion.Idioma("Enviar mensaje al administrador de mi cuenta");
                }
                else
                {
                    lblEmpresaPagaLicencia.Text = Conversion.Idioma("No tiene licencia asociada para uso en Nube Privada");
                    lblValorEmpresaParaLicencia.Visible = false;
                    btnEnviarMensajeAdministrador.Text = Conversion.Idioma("Más Información - como obtener una licencia");
                }
            }
            else
            {
                Close();
            }

            emailResponsable = datosLicenciaPagador.EmailResponsable;
            nombreEmpresa = datosLicenciaPagador.Empresa;
            emailUsuario = usuario?.email;
        }

        /// <summary>
        /// Joins Users to CuentadePago on IdCuentadePago and reads the first row matching the
        /// email. When the table is null or has no rows, every property stays unset, which
        /// SetUsuario treats as having no license.
        /// </summary>
        private DatosLicencia ObtenerDatosPagador(User usuario, out DatosLicencia datosLicencia)
        {
            datosLicencia = new DatosLicencia();

            // Doubling single quotes keeps the email inside the quoted literal, e.g. a'b@x becomes
            // a''b@x. A null email is searched as an empty string.
            string emailSeguro = (usuario.email ?? string.Empty).Replace("'", "''");
            string query = "SELECT CuentadePago.NombreEmpresa, CuentadePago.NombreContacto, CuentadePago.ApellidoContacto, CuentadePago.Email, CuentadePago.Telefono FROM Users INNER JOIN CuentadePago ON Users.IdCuentadePago = CuentadePago.Id WHERE Users.Email = '" + emailSeguro + "'";
            DataTable dtCuentaPago = Conexiones.ConsultaSql(query);

            if (dtCuentaPago != null && dtCuentaPago.Rows.Count > 0)
            {
                datosLicencia.Empresa = dtCuentaPago.Rows[0]["NombreEmpresa"].ToString();
                datosLicencia.EmailResponsable = dtCuentaPago.Rows[0]["Email"].ToString();
                // First and last contact names are joined by one space, e.g. "A" and "B" give "A
                // B".
                datosLicencia.NombreResponsable = dtCuentaPago.Rows[0]["NombreContacto"].ToString() + " " + dtCuentaPago.Rows[0]["ApellidoContacto"].ToString();
            }
            return datosLicencia;
        }

        private void SetLanguageInfo()
        {
            lblIdioma.Text = Conversion.Idioma("Idioma");
            label2.Text = Conversion.Idioma("Usuario") + ": ";
            lblEmpresaPagaLicencia.Text = Conversion.Idioma("Licencia Asociada a") + ": ";
            btnEnviarMensajeAdministrador.Text = Conversion.Idioma("Enviar mensaje al administrador de mi cuenta");
            groupBox1.Text = Conversion.Idioma("Datos de la Licencia");
        }

        /// <summary>
        /// Languages are the column names of Translations minus Key, IsPrimary, Id, Clave and
        /// FechaAlta, so a new language column adds an entry. AppCore.language is preselected by
        /// matching item text; if nothing matches, the default selection stays. With no rows the
        /// combo stays empty.
        /// </summary>
        private void cargarCombo()
        {
            string selectIdiomas = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = N'Translations'" +
                " AND COLUMN_NAME != 'Key' AND COLUMN_NAME != 'IsPrimary' AND COLUMN_NAME != 'Id' AND COLUMN_NAME != 'Clave' AND column_name != 'FechaAlta' ORDER BY COLUMN_NAME ";

            DataTable dtIdiomas = Conexiones.ConsultaSql(selectIdiomas);
            if (dtIdiomas is { Rows.Count: > 0 })
            {
                List<string> idiomas = (from row in dtIdiomas.AsEnumerable()
                                        select row).Select(dr => dr.Field<string>("COLUMN_NAME")).ToList();
                cmbIdiomas.DataSource = idiomas;

                string? language = AppCore.language;
                foreach (object item in cmbIdiomas.Items)
                {
                    if (item.ToString() == language)
                    {
                        cmbIdiomas.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Setting DialogResult closes a modally shown form, and the caller can then read lengua.
        /// </summary>
        private void btnAceptar_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Wired to SelectedIndexChanged. A null or empty selection is ignored, so lengua keeps its
        /// last value.
        /// </summary>
        private void cmbIdioma_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cmbIdiomas.SelectedValue is not null && !string.IsNullOrEmpty(cmbIdiomas.SelectedValue.ToString()))
            {
                lengua = cmbIdiomas.SelectedValue.ToString() ?? String.Empty;
            }
        }

        /// <summary>
        /// The '|' written by SetUsuario marks a signed-in state. In that case it signs out, hides
        /// the license group and closes the two App windows if they are open. Otherwise it runs
        /// SetUsuario again, which closes this form if there is still no token.
        /// </summary>
        private void lblUsuario_Click(object sender, EventArgs e)
        {
            if (lblUsuario.Text.Contains('|'))
            {
                User.CerrarSesion();
                lblUsuario.Text = Conversion.Idioma("Iniciar Sesion");
                lblEmpresaPagaLicencia.Visible = false;
                lblValorEmpresaParaLicencia.Visible = false;
                btnEnviarMensajeAdministrador.Visible = false;
                groupBox1.Visible = false;

                App.m_ElementControl?.Close();
                App.m_GestorContenido?.Close();
            }
            else
            {
                SetUsuario();
            }
        }

        private void lblUsuario_MouseEnter(object sender, EventArgs e)
        {
            LabelUtils.subrayar((Label)sender);
        }

        private void lblUsuario_MouseLeave(object sender, EventArgs e)
        {
            LabelUtils.desSubrayar((Label)sender);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FrmConfiguracion_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// With both company and contact email known, it opens the message dialog. Otherwise it
        /// opens the license information page through the shell, picking the Spanish page only when
        /// lengua is exactly "Español". A failure to start it is shown as an error that includes
        /// the link and is not rethrown.
        /// </summary>
        private void btnEnviarMensajeAdministrador_Click(object sender, EventArgs e)
        {
            if(!string.IsNullOrEmpty(nombreEmpresa) && !string.IsNullOrEmpty(emailResponsable))
            {
                FrmMensajeAdministrador frmMensajeAdministrador = new FrmMensajeAdministrador(emailUsuario, emailResponsable, nombreEmpresa);
                frmMensajeAdministrador.ShowDialog();
            }
            else
            {
                string url = string.Empty;
                if(lengua == "Español")
                {
                    url = Conversion.Idioma("https://bim.vendor.example/updatebim-red-privada/");
                }
                else
                {
                    url = Conversion.Idioma("https://bim.vendor.example/en/updatebim-private-cloud/");
                }

                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }
                catch (Exception)
                {
                    Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ") + url);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmConfiguracion));
            label2 = new Label();
            lblUsuario = new Label();
            lblIdioma = new Label();
            cmbIdiomas = new ComboBox();
            btnAceptar = new Button();
            lblEmpresaPagaLicencia = new Label();
            lblValorEmpresaParaLicencia = new Label();
            btnEnviarMensajeAdministrador = new Button();
            groupBox1 = new GroupBox();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.None;
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label2.Location = new Point(34, 38);
            label2.Margin = new Padding(10, 5, 10, 0);
            label2.Name = "label2";
            label2.Padding = new Padding(10, 0, 0, 0);
            label2.Size = new Size(74, 20);
            label2.TabIndex = 24;
            label2.Text = "Usuario";
            label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblUsuario
            // 
            lblUsuario.Anchor = AnchorStyles.None;
            lblUsuario.AutoSize = true;
            lblUsuario.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblUsuario.Location = new Point(116, 38);
            lblUsuario.Margin = new Padding(3, 5, 3, 0);
            lblUsuario.Name = "lblUsuario";
            lblUsuario.Padding = new Padding(3, 0, 0, 0);
            lblUsuario.Size = new Size(67, 20);
            lblUsuario.TabIndex = 23;
            lblUsuario.Text = "Usuario";
            lblUsuario.TextAlign = ContentAlignment.MiddleLeft;
            lblUsuario.Click += new EventHandler(lblUsuario_Click);
            lblUsuario.MouseEnter += new EventHandler(lblUsuario_MouseEnter);
            lblUsuario.MouseLeave += new EventHandler(lblUsuario_MouseLeave);
            // 
            // lblIdioma
            // 
            lblIdioma.Anchor = AnchorStyles.None;
            lblIdioma.AutoSize = true;
            lblIdioma.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblIdioma.Location = new Point(34, 232);
            lblIdioma.Margin = new Padding(3, 0, 10, 3);
            lblIdioma.Name = "lblIdioma";
            lblIdioma.Padding = new Padding(10, 0, 0, 0);
            lblIdioma.Size = new Size(67, 20);
            lblIdioma.TabIndex = 25;
            lblIdioma.Text = "Idioma";
            lblIdioma.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // cmbIdiomas
            // 
            cmbIdiomas.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            cmbIdiomas.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbIdiomas.Font = new Font("Microsoft Sans Serif", 9.75F);
            cmbIdiomas.FormattingEnabled = true;
            cmbIdiomas.Location = new Point(143, 232);
            cmbIdiomas.Margin = new Padding(3, 5, 3, 0);
            cmbIdiomas.MaxDropDownItems = 60;
            cmbIdiomas.Name = "cmbIdiomas";
            cmbIdiomas.RightToLeft = RightToLeft.No;
            cmbIdiomas.Size = new Size(238, 24);
            cmbIdiomas.Sorted = true;
            cmbIdiomas.TabIndex = 26;
            cmbIdiomas.SelectedIndexChanged += new EventHandler(cmbIdioma_SelectedValueChanged);
            // 
            // btnAceptar
            // 
            btnAceptar.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnAceptar.Location = new Point(412, 269);
            btnAceptar.Name = "btnAceptar";
            btnAceptar.Size = new Size(100, 30);
            btnAceptar.TabIndex = 27;
            btnAceptar.Text = "Aceptar";
            btnAceptar.UseVisualStyleBackColor = true;
            btnAceptar.Click += new EventHandler(btnAceptar_Click);
            // 
            // lblEmpresaPagaLicencia
            // 
            lblEmpresaPagaLicencia.Anchor = AnchorStyles.None;
            lblEmpresaPagaLicencia.AutoSize = true;
            lblEmpresaPagaLicencia.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblEmpresaPagaLicencia.Location = new Point(5, 21);
            lblEmpresaPagaLicencia.Margin = new Padding(10, 5, 10, 0);
            lblEmpresaPagaLicencia.Name = "lblEmpresaPagaLicencia";
            lblEmpresaPagaLicencia.Padding = new Padding(10, 0, 0, 0);
            lblEmpresaPagaLicencia.Size = new Size(74, 20);
            lblEmpresaPagaLicencia.TabIndex = 28;
            lblEmpresaPagaLicencia.Text = "Usuario";
            lblEmpresaPagaLicencia.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblValorEmpresaParaLicencia
            // 
            lblValorEmpresaParaLicencia.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            lblValorEmpresaParaLicencia.AutoSize = true;
            lblValorEmpresaParaLicencia.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblValorEmpresaParaLicencia.Location = new Point(12, 46);
            lblValorEmpresaParaLicencia.Margin = new Padding(3, 5, 3, 0);
            lblValorEmpresaParaLicencia.Name = "lblValorEmpresaParaLicencia";
            lblValorEmpresaParaLicencia.Padding = new Padding(3, 0, 0, 0);
            lblValorEmpresaParaLicencia.Size = new Size(67, 20);
            lblValorEmpresaParaLicencia.TabIndex = 29;
            lblValorEmpresaParaLicencia.Text = "Usuario";
            // 
            // btnEnviarMensajeAdministrador
            // 
            btnEnviarMensajeAdministrador.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnEnviarMensajeAdministrador.Location = new Point(93, 93);
            btnEnviarMensajeAdministrador.Name = "btnEnviarMensajeAdministrador";
            btnEnviarMensajeAdministrador.Size = new Size(384, 30);
            btnEnviarMensajeAdministrador.TabIndex = 30;
            btnEnviarMensajeAdministrador.Text = "Aceptar";
            btnEnviarMensajeAdministrador.UseVisualStyleBackColor = true;
            btnEnviarMensajeAdministrador.Click += new EventHandler(btnEnviarMensajeAdministrador_Click);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(btnEnviarMensajeAdministrador);
            groupBox1.Controls.Add(lblValorEmpresaParaLicencia);
            groupBox1.Controls.Add(lblEmpresaPagaLicencia);
            groupBox1.Location = new Point(29, 82);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(483, 129);
            groupBox1.TabIndex = 31;
            groupBox1.TabStop = false;
            groupBox1.Text = "groupBox1";
            // 
            // FrmConfiguracion
            // 
            AcceptButton = btnAceptar;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(524, 311);
            Controls.Add(groupBox1);
            Controls.Add(btnAceptar);
            Controls.Add(lblIdioma);
            Controls.Add(cmbIdiomas);
            Controls.Add(label2);
            Controls.Add(lblUsuario);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MaximumSize = new Size(540, 350);
            MinimizeBox = false;
            MinimumSize = new Size(540, 350);
            Name = "FrmConfiguracion";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Configuración";
            Load += new EventHandler(FrmConfiguracion_Load);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
    /// <summary>
    /// Paying-account data for the license. ObtenerDatosPagador fills Empresa, EmailResponsable and
    /// NombreResponsable, and an empty Empresa means no associated license.
    /// </summary>
    public class DatosLicencia
    {
        public string Empresa { get; set; }
        public string EmailResponsable { get; set; }
        public string NombreResponsable { get; set; }
        public DateTime FechaFinalCatalogo { get; set; }
    }
}
