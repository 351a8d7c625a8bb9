-- UpdateBIM database on PostgreSQL 15, standing in for the SQL Server database that the add-in reads
-- and writes through stubs/SqlClient. Every table and column named by the code's SQL, typed as the
-- code reads them back: uniqueidentifier -> uuid, bit -> boolean, varbinary -> bytea,
-- datetime -> timestamp, int -> integer, nvarchar -> text. Names are unquoted, so PostgreSQL folds
-- them to lower case on both sides and the code's mixed spellings (Tipos/tipos, Id/id) all match.
-- Load with: psql -d UpdateBIM -f UpdateBIM.sql

-- Case-insensitive comparison, as SQL Server's default collation does; used by the stand-in for
-- the INFORMATION_SCHEMA.COLUMNS lookup.
CREATE COLLATION IF NOT EXISTS ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);

-- Users and manufacturers
CREATE TABLE Users (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Usuario text,
  Email text,
  Nombre text,
  IdWordpress integer,
  IsAdmin boolean DEFAULT false,
  NumberManufacturerPermited integer,
  IsAuthorized boolean DEFAULT false,
  LastComputer text,
  IdCuentadePago uuid
);

CREATE TABLE CuentadePago (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  NombreEmpresa text,
  NombreContacto text,
  ApellidoContacto text,
  Email text,
  Telefono text
);

CREATE TABLE RateMB (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  MBMin integer,
  MBMax integer,
  Price numeric(10,2) DEFAULT 0
);

CREATE TABLE RateUsers (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  UsersMin integer,
  UsersMax integer,
  Price numeric(10,2) DEFAULT 0
);

CREATE TABLE Manufacturer (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  IsPublic boolean DEFAULT false,
  IdImage uuid,
  Slug text,
  PrefijoParametro text,
  SufijoParametroInterior text,
  IdRateMB uuid,
  IdRateUsers uuid,
  FechaVencimientoCuentadePago timestamp,
  ShowOnlyParametrosCompartidos boolean DEFAULT false,
  Thickness_Parameter text
);

CREATE TABLE UsersManufacturer (
  IdUser uuid NOT NULL,
  IdManufacturer uuid NOT NULL,
  IsAdmin boolean DEFAULT false,
  IsOwner boolean DEFAULT false
);

CREATE TABLE Languages (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  ISO text
);

CREATE TABLE Manufacturer_Language (
  Id_Manufacturer uuid NOT NULL,
  Id_Language uuid NOT NULL,
  IsPrimary boolean DEFAULT false
);

CREATE TABLE UsersManufacturer_Language (
  IdUser uuid NOT NULL,
  IdManufacturer uuid NOT NULL,
  IdLanguage uuid
);

CREATE TABLE Tags (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  IdManufacturer uuid
);

CREATE TABLE FacturacionContenido (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  IdManufacturer uuid,
  Fecha timestamp DEFAULT LOCALTIMESTAMP,
  MBActual integer,
  MBMax integer,
  IdUsers uuid
);

CREATE TABLE FacturacionUsuarios (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  IdManufacturer uuid,
  Fecha timestamp DEFAULT LOCALTIMESTAMP,
  UsersActual integer,
  UsersMax integer,
  IdUsers uuid
);

CREATE TABLE UsersEmailInvitation (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  EmailTo text,
  EmailSubject text,
  EmailContent text,
  EmailDate timestamp DEFAULT LOCALTIMESTAMP,
  IdUserInvitation uuid
);

-- Binary data, documents and images
CREATE TABLE DocumentData (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Data bytea
);

CREATE TABLE Document (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  MD5 text,
  IdData uuid,
  VersionRevit text,
  IsInsertable boolean DEFAULT false,
  FechaModificacion timestamp,
  File_Extension text,
  Revit_Category text,
  Host text,
  Element_Type text,
  Placement_Type text
);

CREATE TABLE DocumentSubcategory (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  IdDocument uuid,
  Type text,
  Subcategory text,
  Value text
);

CREATE TABLE Image (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  MD5 text,
  IdData uuid
);

CREATE TABLE Image_Thumbnail (
  IdImage uuid NOT NULL,
  Thumbnail bytea
);

CREATE TABLE Attachment (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  IdData uuid,
  MD5 text,
  Size integer
);

-- Catalogue: families, types, classes
CREATE TABLE FamilyItem (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  IdManufacturer uuid,
  Description text,
  Obsoleto boolean DEFAULT false,
  IsPublished boolean DEFAULT false,
  IsMaterial boolean DEFAULT false,
  IsGroup boolean DEFAULT false,
  Usetxt boolean DEFAULT false,
  TxtFile text
);

CREATE TABLE FamilyClass (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  IdNivel integer,
  IdSubNivel uuid
);

CREATE TABLE Manufacturer_FamilyClass (
  idManufacturer uuid NOT NULL,
  idFamilyClass uuid NOT NULL
);

CREATE TABLE FamilyClass_FamilyItem (
  IdFamilyClass uuid NOT NULL,
  IdFamilyItem uuid NOT NULL
);

CREATE TABLE FamilyItem_Document (
  IdFamilyItem uuid NOT NULL,
  IdDocument uuid NOT NULL,
  FechaAlta timestamp,
  UsuarioAlta uuid,
  FechaBaja timestamp,
  UsuarioBaja uuid
);

CREATE TABLE FamilyItem_Document_Version (
  IdFamilyItem uuid NOT NULL,
  IdDocument uuid NOT NULL,
  VersionRevit text,
  FechaAlta timestamp,
  UsuarioAlta uuid,
  FechaBaja timestamp,
  Estado integer
);

CREATE TABLE FamilyItem_Image (
  IdFamilyItem uuid NOT NULL,
  IdImage uuid,
  PorDefecto boolean
);

CREATE TABLE FamilyItem_Attachment (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  IdFamilyItem uuid,
  IdAttachment uuid,
  Name text
);

CREATE TABLE FamilyItem_Attachment_Languages (
  IdFamilyItem_Attachment uuid NOT NULL,
  IdLanguage uuid
);

CREATE TABLE FamilyItem_Group (
  IdFamilyItem uuid NOT NULL,
  IdFamilyItemObject uuid,
  IdManufacturerObject uuid,
  TypeName text,
  Count integer,
  IdTypeObject uuid
);

CREATE TABLE Users_FamilyItem (
  IdUser uuid NOT NULL,
  IdFamilyItem uuid NOT NULL
);

CREATE TABLE Tipos (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  UniqueId text,
  OriginalName text,
  Description text,
  IdImageDocument uuid,
  IdImageBumpDocument uuid
);

CREATE TABLE FamilyItem_Tipos (
  IdFamilyItem uuid NOT NULL,
  IdTipos uuid NOT NULL
);

CREATE TABLE Tipos_Attachment (
  IdFamilyItem_Attachment uuid NOT NULL,
  IdTipo uuid
);

CREATE TABLE Parameters (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Name text,
  Value text
);

CREATE TABLE Tipos_Parameters (
  idTipo uuid NOT NULL,
  idParameter uuid NOT NULL
);

CREATE TABLE SyvadorNombresAntiguos (
  FamiliaAntigua text,
  TipoAntiguo text,
  FamiliaNueva text,
  TipoNuevo text,
  FamilyItem uuid,
  idTipo uuid
);

-- Parameters of the manufacturers
CREATE TABLE ParameterType (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Type text
);

CREATE TABLE Parameter_Manufacturer (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  IdManufacturer uuid,
  IdParameterType uuid,
  guidParameterFile uuid,
  Name text,
  DataCategory text,
  Grupo text,
  IdGrupo integer,
  Visible boolean DEFAULT false,
  Description text,
  UserModificable boolean DEFAULT false,
  Compartido boolean DEFAULT false,
  IsInstance boolean DEFAULT false,
  InternalNameParameter text,
  Erased boolean DEFAULT false,
  CreateDate timestamp DEFAULT LOCALTIMESTAMP,
  CreateUser uuid,
  ErasedDate timestamp,
  ErasedUser uuid
);

CREATE TABLE Parameter_Manufacturer_MuroInterior (
  guidParameterFile uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  guidParameterFile_Parameter uuid,
  Name text
);

CREATE TABLE Parameter_Tipos (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  IdTipo uuid,
  IdParameter_Manufacturer uuid,
  Valor text,
  Usetxt boolean DEFAULT false,
  IsInstance boolean DEFAULT false,
  IsModifiedbyAdmin boolean DEFAULT false,
  ModifyDate timestamp DEFAULT LOCALTIMESTAMP,
  ModifyUser uuid
);

CREATE TABLE ParameterCategory (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Category text,
  IdRevitCategory integer
);

CREATE TABLE ParameterManufacturer_ParameterCategory (
  IdParameterManufacturer uuid NOT NULL,
  IdParameterCategory uuid NOT NULL
);

CREATE TABLE ManageInternalParameter (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  IdCodigo bigint,
  IdName text,
  IdValue text
);

-- Translations
CREATE TABLE Translations (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Clave text,
  IsPrimary boolean DEFAULT false,
  Español text,
  English text,
  Italiano text,
  Français text,
  Deutsh text,
  Português text
);

CREATE TABLE Translations_Content (
  Origin_Table text,
  Origin_Field text,
  Origin_Id uuid,
  Id_Language uuid,
  Value text
);

-- Program versions, metrics and logs
CREATE TABLE ProgramVersion (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  Version integer,
  VersionNumber text,
  Description text,
  IsMandatory boolean DEFAULT false
);

CREATE TABLE MetricsData (
  Id uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  IdMetric uuid,
  Value1 text,
  Value2 text,
  Value3 text,
  Value4 text,
  Value5 text,
  Value6 text,
  Date timestamp DEFAULT LOCALTIMESTAMP,
  IdUser uuid,
  programVersion bigint
);

CREATE TABLE LogsPlugin (
  consulta text,
  usuario text,
  ip text,
  email text
);

CREATE TABLE LogsControl (
  IdUsuario uuid NOT NULL
);
