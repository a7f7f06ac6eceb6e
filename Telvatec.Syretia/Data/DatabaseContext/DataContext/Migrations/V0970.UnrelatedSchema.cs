/*
 * Creates the application's whole database schema in one Entity Framework Core migration aimed at
 * SQLite, and records the model that schema corresponds to. BuildTargetModel describes each
 * entity's properties, keys, length limits and relationships; EF Core keeps this as the model
 * state after the migration and compares the next model change against it. Up turns that
 * description into DDL in three phases: it creates each table with its primary key, then adds
 * foreign keys once all tables exist, then indexes the link table's two key columns. The two
 * methods must stay in step, or the next generated migration will try to add or drop the
 * difference.
 */
using System;
using Telvatec.Syretia.CrossCutting.DataModel.Models.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Query.Expressions;
using Microsoft.EntityFrameworkCore.Update;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20170308173013_V0.9.7.0")]
    public partial class V0970 : Migration
    {
        /// <summary>
        /// Describes the model as it stands after this migration. It uses string property names and
        /// CLR types rather than lambdas, so the description does not read the entity classes'
        /// members. Each entity appears twice. The first block declares its scalar properties and
        /// key, and a later block adds its relationships. EF Core merges both into one entity
        /// definition.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The int key is generated on add. Together with the Autoincrement annotation on the
            // Accounts column in Up, a new Account left at Id 0 receives its id from the database
            // on insert.
            modelBuilder.Entity(typeof(Account), builder =>
                {
                    builder.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<bool>("IsActivated");

                    // Password and Username are required and capped at 255 characters. Up repeats
                    // the same limits as maxLength 255 and nullable false on the Accounts columns,
                    // so a change here must be made there as well.
                    builder.Property<string>("Password")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<string>("Username")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // The Guid key is generated on add. EF Core creates the value on the client when an
            // entity with an empty Guid is added, so the ChannelProviders column in Up has no
            // database default.
            modelBuilder.Entity(typeof(ChannelProvider), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // Fee is stored as a long and the two amount limits as float. TransferType and
                    // ReceivingCountry store all three as double. Changing a type here also needs
                    // the matching ChannelProviders column changed.
                    builder.Property<long>("Fee");

                    builder.Property<float>("MaximumAmount");

                    builder.Property<float>("MinimumAmount");

                    builder.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // Keyed by its string Key with no value generation, so every Config row must be given
            // its key before saving. The key is limited to 255 characters, and Value is required
            // with the same limit.
            modelBuilder.Entity(typeof(Config), builder =>
                {
                    builder.Property<string>("Key")
                        .HasMaxLength(255);

                    builder.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Key");
                });

            // TransactionId is a nullable Guid, so a Confirmation may exist without a Transaction.
            // The relationship that uses this key is declared in the second group of blocks.
            modelBuilder.Entity(typeof(Confirmation), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<DateTime>("CreationDateTime");

                    // DeviceToken here and on Notification is limited to 225 characters, while
                    // most other strings use 255. The Confirmations and Notifications columns in
                    // Up carry the same 225.
                    builder.Property<string>("DeviceToken")
                        .IsRequired()
                        .HasMaxLength(225);

                    builder.Property<string>("Pincode")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<Guid?>("TransactionId");

                    builder.HasKey("Id");
                });

            // The int key is generated on add, matching the Autoincrement Countries column in Up.
            // Both language-name strings are required and capped at 255.
            modelBuilder.Entity(typeof(Country), builder =>
                {
                    builder.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<string>("ThreeLetterLanguageName")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<string>("TwoLetterLanguageName")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // The int key matches the int CurrencyId column that Up adds to UserAccounts.
            modelBuilder.Entity(typeof(Currency), builder =>
                {
                    builder.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // ErrorType rows are the principal of the ResultCodeId foreign key that Up adds to
            // ServiceRequestResults.
            modelBuilder.Entity(typeof(ErrorType), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // ReceivingCountry is a plain int column with no relationship configured on it.
            // TransferTypeId is the nullable key of the optional TransferType link declared later.
            modelBuilder.Entity(typeof(Invoice), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<double>("Amount");

                    builder.Property<DateTime>("DateTimeSent");

                    builder.Property<string>("DestinationMSISDN")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<double>("Fee");

                    builder.Property<int>("ReceivingCountry");

                    builder.Property<DateTime>("TimeToLive");

                    builder.Property<string>("TransferNumber")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<Guid?>("TransferTypeId");

                    builder.HasKey("Id");
                });

            // Unlike most Guid keys here, LogLevel ids are never generated, so code that inserts a
            // LogLevel must set Id itself. An unset Id is stored as the empty Guid, and a second
            // such row would collide on the primary key.
            modelBuilder.Entity(typeof(LogLevel), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedNever();

                    builder.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // LogType ids are never generated either, so each inserted LogType needs an Id
            // assigned by the caller.
            modelBuilder.Entity(typeof(LogType), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedNever();

                    builder.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // Module also gets an Owner relationship to UserAccount and takes part in the
            // ServiceRequestTypeModule link. Both are declared further down.
            modelBuilder.Entity(typeof(Module), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // Message allows up to 500 characters, twice the usual 255. The Notifications column
            // in Up matches.
            modelBuilder.Entity(typeof(Notification), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<string>("DeviceToken")
                        .IsRequired()
                        .HasMaxLength(225);

                    builder.Property<string>("Message")
                        .IsRequired()
                        .HasMaxLength(500);

                    builder.HasKey("Id");
                });

            // OutboundQueue ids are never generated, so whoever enqueues a row supplies its Guid.
            // All three strings are required and capped at 255.
            modelBuilder.Entity(typeof(OutboundQueue), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedNever();

                    builder.Property<DateTime>("CreationDateTime");

                    builder.Property<string>("DestinationMSISDN")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<string>("Message")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<string>("Subject")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // Value is a non-nullable double, so every PaymentType carries a number, defaulting to
            // 0 if unset.
            modelBuilder.Entity(typeof(PaymentType), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<double>("Value");

                    builder.HasKey("Id");
                });

            // Keyed by the string PrimaryKeyName. Its length is set through the raw MaxLength
            // annotation instead of HasMaxLength, which records the same 255 limit that the
            // PrimaryKeyAssignments column uses in Up.
            modelBuilder.Entity(typeof(PrimaryKeyAssignment), builder =>
                {
                    builder.Property<string>("PrimaryKeyName")
                        .HasAnnotation("MaxLength", 255);

                    // PrimaryKeyValue and TransferAvailableMessage have neither a required flag
                    // nor a length, so Up creates them as nullable text without a limit.
                    builder.Property<string>("PrimaryKeyValue");

                    // ReceivingCountry is a plain int column. The relationship to the
                    // ReceivingCountry entity uses a separate ReceivingCountryId key, declared
                    // later.
                    builder.Property<int>("ReceivingCountry");

                    builder.Property<string>("TransferAvailableMessage");

                    builder.HasKey("PrimaryKeyName");
                });

            // The int key is generated on add, matching the Autoincrement ReceivingCountries
            // column. Fee and both amount limits are non-nullable doubles.
            modelBuilder.Entity(typeof(ReceivingCountry), builder =>
                {
                    builder.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<double>("Fee");

                    builder.Property<double>("MaximumAmount");

                    builder.Property<double>("MinimumAmount");

                    builder.HasKey("Id");
                });

            // Provider is stored as a plain int. RequestTypeId is the nullable key of the optional
            // RequestType relationship declared later.
            modelBuilder.Entity(typeof(ServiceRequest), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<DateTime>("DateTimeSent");

                    builder.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<int>("Provider");

                    builder.Property<Guid?>("RequestTypeId");

                    builder.HasKey("Id");
                });

            // ServiceRequestId is a non-nullable Guid, so every result row must hold a value for
            // it. ResultCodeId is the nullable key of the ResultCode relationship.
            modelBuilder.Entity(typeof(ServiceRequestResult), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<bool>("IsTakenCareBy");

                    builder.Property<string>("Message");

                    builder.Property<Guid?>("ResultCodeId");

                    builder.Property<Guid>("ServiceRequestId");

                    builder.HasKey("Id");
                });

            modelBuilder.Entity(typeof(ServiceRequestType), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // TransactionLogHeader ids are never generated, so the writer of each log header
            // supplies its Guid. Every string is optional and unbounded, and only DateTimeCalled
            // is required.
            modelBuilder.Entity(typeof(TransactionLogHeader), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedNever();

                    builder.Property<string>("CorrelationId");

                    builder.Property<DateTime>("DateTimeCalled");

                    builder.Property<string>("DeviceToken");

                    builder.Property<string>("FromClient");

                    builder.Property<string>("InnerExceptionMessage");

                    builder.Property<string>("Message");

                    builder.Property<Guid?>("ServiceRequestId");

                    builder.HasKey("Id");
                });

            // Ids are never generated. Message is required but has no length limit. The two
            // nullable Guids are the keys of the two relationships configured for this entity
            // further down.
            modelBuilder.Entity(typeof(TransactionLogTail), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedNever();

                    builder.Property<DateTime>("DateTimeCalled");

                    builder.Property<string>("Message")
                        .IsRequired();

                    builder.Property<Guid?>("ReferenceTransactionId");

                    builder.Property<Guid?>("TransactionLogHeaderId");

                    builder.HasKey("Id");
                });

            // ScheduleDate is required. TransferNumber is optional and unbounded.
            // TransactionStatusId is the key of the one-to-one Transaction relationship.
            modelBuilder.Entity(typeof(TransactionOutboundQueue), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<DateTime>("DateScheduled");

                    builder.Property<string>("TransferNumber");

                    builder.Property<Guid?>("TransactionStatusId");

                    builder.HasKey("Id");
                });

            // All three amounts are doubles and Name is required and capped at 255. TransferType
            // is the principal of Invoice.TransferTypeId.
            modelBuilder.Entity(typeof(TransferType), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<double>("Fee");

                    builder.Property<double>("MaximumAmount");

                    builder.Property<double>("MinimumAmount");

                    builder.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.HasKey("Id");
                });

            // Only scalar properties appear here. The key columns for payment type, currency,
            // country and the three transaction links come from the relationships declared further
            // down, and Up creates them in UserAccounts.
            modelBuilder.Entity(typeof(UserAccount), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<DateTime?>("DateOfBirth");

                    builder.Property<string>("DeviceType");

                    builder.Property<string>("DocumentNumber");

                    builder.Property<string>("FirstName")
                        .IsRequired()
                        .HasMaxLength(255);

                    // IdentityToken is optional but limited to 500 characters. DateOfBirth is the
                    // only nullable date on this entity.
                    builder.Property<string>("IdentityToken")
                        .HasMaxLength(500);

                    builder.Property<string>("LastName")
                        .IsRequired()
                        .HasMaxLength(255);

                    // MSISDN, FirstName and LastName are the required strings, each capped at 255.
                    builder.Property<string>("MSISDN")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<string>("PinCode");

                    builder.Property<DateTime>("RegistrationDate");
                });

            // Number is required. ProviderId is the optional key to ChannelProvider, and OwnerId
            // comes from the Owner relationship declared below.
            modelBuilder.Entity(typeof(UserAccountChannelProvider), builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<string>("Number")
                        .IsRequired()
                        .HasMaxLength(255);

                    builder.Property<Guid?>("ProviderId");
                });

            // Addressed by name rather than by CLR type, this entity is the link between Module
            // and ServiceRequestType. Both of its Guid keys are non-nullable, so each row joins
            // exactly one module to one request type, and its own Guid Id is generated on add.
            modelBuilder.Entity("ServiceRequestTypeModule", builder =>
                {
                    builder.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    builder.Property<Guid>("ModuleId");

                    builder.Property<Guid>("RequestTypeId");

                    builder.HasKey("Id");
                });

            // Each Account may have one Country, and each Country exposes its Accounts collection.
            // The CountryId key is named only here and in the foreign key that Up adds.
            modelBuilder.Entity(typeof(Account), builder =>
                {
                    builder.HasOne(typeof(Country), "Country")
                        .WithMany("Accounts")
                        .HasForeignKey("CountryId");
                });

            // WithMany() with no name gives Transaction no collection of confirmations, so the
            // link can only be followed from Confirmation. In Up, this key references the
            // TransactionLogHeaders table.
            modelBuilder.Entity(typeof(Confirmation), builder =>
                {
                    builder.HasOne(typeof(Transaction), "Transaction")
                        .WithMany()
                        .HasForeignKey("TransactionId");
                });

            // The Invoices collection on TransferType is the inverse of this link. Deletes of a
            // TransferType are governed by the Restrict key that Up adds.
            modelBuilder.Entity(typeof(Invoice), builder =>
                {
                    builder.HasOne(typeof(TransferType), "TransferType")
                        .WithMany("Invoices")
                        .HasForeignKey("TransferTypeId");
                });

            // Restrict makes the database refuse to delete a UserAccount that still owns Modules.
            // Those modules must be removed or reassigned first; they are not deleted along with
            // their owner.
            modelBuilder.Entity(typeof(Module), builder =>
                {
                    builder.HasOne(typeof(UserAccount), "Owner")
                        .WithMany("Modules")
                        .HasForeignKey("OwnerId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Links through ReceivingCountryId, which is distinct from the plain int
            // ReceivingCountry property above. The inverse collection on ReceivingCountry is
            // PrimaryKeyAssignments.
            modelBuilder.Entity(typeof(PrimaryKeyAssignment), builder =>
                {
                    builder.HasOne(typeof(ReceivingCountry), "ReceivingCountry")
                        .WithMany("PrimaryKeyAssignments")
                        .HasForeignKey("ReceivingCountryId");
                });

            // The RequestType link has no inverse collection. ServiceRequestType exposes its
            // module links instead, through ServiceRequestTypesModules.
            modelBuilder.Entity(typeof(ServiceRequest), builder =>
                {
                    builder.HasOne(typeof(ServiceRequestType), "RequestType")
                        .WithMany()
                        .HasForeignKey("RequestTypeId");
                });

            // The navigation is typed ServiceRequestResultType, and in Up the ResultCodeId key
            // references the ErrorTypes table.
            modelBuilder.Entity(typeof(ServiceRequestResult), builder =>
                {
                    builder.HasOne(typeof(ServiceRequestResultType), "ResultCode")
                        .WithMany()
                        .HasForeignKey("ResultCodeId");
                });

            // A ServiceRequest lists its log headers in TransactionsLogsHeader. A header's
            // ServiceRequestId may be null, so headers can exist without a request.
            modelBuilder.Entity(typeof(TransactionLogHeader), builder =>
                {
                    builder.HasOne(typeof(ServiceRequest), "ServiceRequest")
                        .WithMany("TransactionsLogsHeader")
                        .HasForeignKey("ServiceRequestId");
                });

            // In a one-to-one relationship, EF Core cannot infer which side holds the key, so
            // HasForeignKey names TransactionLogTail as the dependent. Each tail points to at most
            // one Transaction, and no Transaction is referenced by two tails through this link.
            modelBuilder.Entity(typeof(TransactionLogTail), builder =>
                {
                    builder.HasOne(typeof(Transaction), "ReferenceTransaction")
                        .WithOne()
                        .HasForeignKey(typeof(TransactionLogTail), "ReferenceTransactionId");

                    // No navigation name is given, so a tail has no property leading back to its
                    // header. The header reaches its tails through the TransactionsLogTail
                    // collection.
                    builder.HasOne(typeof(TransactionLogHeader))
                        .WithMany("TransactionsLogTail")
                        .HasForeignKey("TransactionLogHeaderId");
                });

            // This is also one-to-one, with TransactionOutboundQueue as the dependent holding
            // TransactionStatusId. A Transaction reaches its single queue entry through its
            // TransactionOutboundQueue navigation.
            modelBuilder.Entity(typeof(TransactionOutboundQueue), builder =>
                {
                    builder.HasOne(typeof(Transaction), "Transaction")
                        .WithOne("TransactionOutboundQueue")
                        .HasForeignKey(typeof(TransactionOutboundQueue), "TransactionStatusId");
                });

            // UserAccount has three separate links to Transaction. Each one has its own navigation
            // and key column, so EF Core does not confuse them. None has an inverse collection, so
            // a Transaction cannot list the users that reference it.
            modelBuilder.Entity(typeof(UserAccount), builder =>
                {
                    builder.HasOne(typeof(PaymentType), "AssociatedPaymentType")
                        .WithMany()
                        .HasForeignKey("PaymentTypeId");

                    builder.HasOne(typeof(Currency), "Currency")
                        .WithMany()
                        .HasForeignKey("CurrencyId");

                    // This Country link also uses a CountryId key, but on the UserAccounts table.
                    // It is independent of the Account relationship of the same name.
                    builder.HasOne(typeof(Country), "Country")
                        .WithMany()
                        .HasForeignKey("CountryId");

                    builder.HasOne(typeof(Transaction), "LastTransaction")
                        .WithMany()
                        .HasForeignKey("LastTransactionId");

                    builder.HasOne(typeof(Transaction), "LastTransfer")
                        .WithMany()
                        .HasForeignKey("LastTransferId");

                    builder.HasOne(typeof(Transaction), "PendingTransaction")
                        .WithMany()
                        .HasForeignKey("PendingTransactionId");
                });

            // Owner is optional, since OwnerId is nullable in Up. A UserAccount lists its channel
            // links in AssociatedProviders.
            modelBuilder.Entity(typeof(UserAccountChannelProvider), builder =>
                {
                    builder.HasOne(typeof(UserAccount), "Owner")
                        .WithMany("AssociatedProviders")
                        .HasForeignKey("OwnerId");

                    builder.HasOne(typeof(ChannelProvider), "Provider")
                        .WithMany()
                        .HasForeignKey("ProviderId");
                });
            // Cascade is set on both sides, so deleting a Module or a ServiceRequestType also
            // deletes its link rows. In Up, these two keys are declared inline with
            // ReferentialAction.Cascade.
            modelBuilder.Entity("ServiceRequestTypeModule", builder =>
                {
                    builder.HasOne(typeof(Module), "Module")
                        .WithMany()
                        .HasForeignKey("ModuleId")
                        .OnDelete(DeleteBehavior.Cascade);

                    builder.HasOne(typeof(ServiceRequestType), "RequestType")
                        .WithMany("ServiceRequestTypesModules")
                        .HasForeignKey("RequestTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }

        /// <summary>
        /// Tables are created first with only their primary keys, and most foreign keys are added
        /// afterwards. This way each principal table already exists however the tables are ordered.
        /// Finally, the link table's key columns are indexed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Sqlite:Autoincrement annotation makes the SQLite provider declare this integer
            // key AUTOINCREMENT. Ids then keep rising and are not reused after rows are deleted.
            migrationBuilder.CreateTable(
                name: "Accounts",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsActivated = table.Column<bool>(nullable: false),
                    Password = table.Column<string>(maxLength: 255, nullable: false),
                    Username = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    // Primary key constraints follow the PK_<table> naming pattern. The model
                    // snapshot and later migrations rely on these names to find the constraints
                    // again.
                    table.PrimaryKey("PK_Accounts", x => x.Id);
                });

            // The Guid Id has no annotation or default, because EF Core supplies the value before
            // insert for entities whose key is generated on add.
            migrationBuilder.CreateTable(
                name: "ChannelProviders",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Fee = table.Column<long>(nullable: false),
                    MaximumAmount = table.Column<float>(nullable: false),
                    MinimumAmount = table.Column<float>(nullable: false),
                    Name = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ChannelProviders", x => x.Id);
                });

            // The text primary key Key is non-nullable, so every Configs row must carry a key of
            // at most 255 characters.
            migrationBuilder.CreateTable(
                name: "Configs",
                columns: table => new
                {
                    Key = table.Column<string>(maxLength: 255, nullable: false),
                    Value = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Configs", x => x.Key);
                });

            // TransactionId is nullable here. Its foreign key to TransactionLogHeaders is added
            // after all tables exist.
            migrationBuilder.CreateTable(
                name: "Confirmations",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CreationDateTime = table.Column<DateTime>(nullable: false),
                    DeviceToken = table.Column<string>(maxLength: 225, nullable: false),
                    Pincode = table.Column<string>(maxLength: 255, nullable: false),
                    TransactionId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Confirmations", x => x.Id);
                });

            // Countries uses an autoincrement int key, which matches the int CountryId columns
            // that reference it from Accounts and UserAccounts.
            migrationBuilder.CreateTable(
                name: "Countries",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ThreeLetterLanguageName = table.Column<string>(maxLength: 255, nullable: false),
                    TwoLetterLanguageName = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Countries", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Currencies",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Currencies", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ErrorTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ErrorTypes", x => x.Id);
                });

            // This table is named Invoice in the singular. The foreign key added later refers to
            // it by that exact name, so renaming it means changing both places.
            migrationBuilder.CreateTable(
                name: "Invoice",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Amount = table.Column<double>(nullable: false),
                    DateTimeSent = table.Column<DateTime>(nullable: false),
                    DestinationMSISDN = table.Column<string>(maxLength: 255, nullable: false),
                    Fee = table.Column<double>(nullable: false),
                    ReceivingCountry = table.Column<int>(nullable: false),
                    TimeToLive = table.Column<DateTime>(nullable: false),
                    TransferNumber = table.Column<string>(maxLength: 255, nullable: false),
                    TransferTypeId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Invoice", x => x.Id);
                });

            // LogLevels and LogTypes have plain Guid keys with no generation annotation,
            // consistent with their ids being supplied by the caller.
            migrationBuilder.CreateTable(
                name: "LogLevels",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LogLevels", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LogTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LogTypes", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Modules",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Modules", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Notifications",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DeviceToken = table.Column<string>(maxLength: 225, nullable: false),
                    Message = table.Column<string>(maxLength: 500, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Notifications", x => x.Id);
                });

            // OutboundQueue is named in the singular, and all of its strings are non-nullable with
            // a limit of 255.
            migrationBuilder.CreateTable(
                name: "OutboundQueue",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CreationDateTime = table.Column<DateTime>(nullable: false),
                    DestinationMSISDN = table.Column<string>(maxLength: 255, nullable: false),
                    Message = table.Column<string>(maxLength: 255, nullable: false),
                    Subject = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OutboundQueue", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "PaymentTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(maxLength: 255, nullable: false),
                    Value = table.Column<double>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PaymentTypes", x => x.Id);
                });

            // The primary key is the text column PrimaryKeyName. The two trailing strings are
            // nullable and unbounded.
            migrationBuilder.CreateTable(
                name: "PrimaryKeyAssignments",
                columns: table => new
                {
                    PrimaryKeyName = table.Column<string>(maxLength: 255, nullable: false),
                    PrimaryKeyValue = table.Column<string>(nullable: true),
                    ReceivingCountry = table.Column<int>(nullable: false),
                    TransferAvailableMessage = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PrimaryKeyAssignments", x => x.PrimaryKeyName);
                });

            // The integer key is autoincremented and referenced by PrimaryKeyAssignments through a
            // later foreign key.
            migrationBuilder.CreateTable(
                name: "ReceivingCountries",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Fee = table.Column<double>(nullable: false),
                    MaximumAmount = table.Column<double>(nullable: false),
                    MinimumAmount = table.Column<double>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReceivingCountries", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ServiceRequests",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DateTimeSent = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(maxLength: 255, nullable: false),
                    Provider = table.Column<int>(nullable: false),
                    RequestTypeId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceRequests", x => x.Id);
                });

            // ServiceRequestId is non-nullable, while ResultCodeId and Message may be null.
            migrationBuilder.CreateTable(
                name: "ServiceRequestResults",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    IsTakenCareBy = table.Column<bool>(nullable: false),
                    Message = table.Column<string>(nullable: true),
                    ResultCodeId = table.Column<Guid>(nullable: true),
                    ServiceRequestId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceRequestResults", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ServiceRequestTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceRequestTypes", x => x.Id);
                });

            // TransactionLogHeaders is the principal table for the transaction foreign keys added
            // later, from Confirmations, UserAccounts, TransactionLogTails and
            // TransactionOutboundQueue. Rows referenced by them cannot be deleted while those
            // references remain.
            migrationBuilder.CreateTable(
                name: "TransactionLogHeaders",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CorrelationId = table.Column<string>(nullable: true),
                    DateTimeCalled = table.Column<DateTime>(nullable: false),
                    DeviceToken = table.Column<string>(nullable: true),
                    FromClient = table.Column<string>(nullable: true),
                    InnerExceptionMessage = table.Column<string>(nullable: true),
                    Message = table.Column<string>(nullable: true),
                    ServiceRequestId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TransactionLogHeaders", x => x.Id);
                });

            // Message is non-nullable with no length limit. Both key columns are nullable, so a
            // tail may belong to no header and reference no transaction.
            migrationBuilder.CreateTable(
                name: "TransactionLogTails",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DateTimeCalled = table.Column<DateTime>(nullable: false),
                    Message = table.Column<string>(nullable: false),
                    ReferenceTransactionId = table.Column<Guid>(nullable: true),
                    TransactionLogHeaderId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TransactionLogTails", x => x.Id);
                });

            // TransferNumber and TransactionStatusId are nullable, while DateScheduled is
            // required.
            migrationBuilder.CreateTable(
                name: "TransactionOutboundQueue",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DateScheduled = table.Column<DateTime>(nullable: false),
                    TransferNumber = table.Column<string>(nullable: true),
                    TransactionStatusId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TransactionOutboundQueue", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "TransferTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Fee = table.Column<double>(nullable: false),
                    MaximumAmount = table.Column<double>(nullable: false),
                    MinimumAmount = table.Column<double>(nullable: false),
                    Name = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TransferTypes", x => x.Id);
                });

            // The foreign-key columns follow the scalar ones. CurrencyId and CountryId are int, to
            // match the integer keys of Currencies and Countries, and the rest are Guid. All of
            // them are nullable, so a user can be stored before any of these links is set.
            migrationBuilder.CreateTable(
                name: "UserAccounts",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    DateOfBirth = table.Column<DateTime>(nullable: true),
                    DeviceType = table.Column<string>(nullable: true),
                    DocumentNumber = table.Column<string>(nullable: true),
                    FirstName = table.Column<string>(maxLength: 255, nullable: false),
                    IdentityToken = table.Column<string>(maxLength: 500, nullable: true),
                    LastName = table.Column<string>(maxLength: 255, nullable: false),
                    MSISDN = table.Column<string>(maxLength: 255, nullable: false),
                    PinCode = table.Column<string>(nullable: true),
                    RegistrationDate = table.Column<DateTime>(nullable: false),
                    PaymentTypeId = table.Column<Guid>(nullable: true),
                    CurrencyId = table.Column<int>(nullable: true),
                    CountryId = table.Column<int>(nullable: true),
                    LastTransactionId = table.Column<Guid>(nullable: true),
                    LastTransferId = table.Column<Guid>(nullable: true),
                    PendingTransactionId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserAccounts", x => x.Id);
                });

            // OwnerId and ProviderId are nullable Guid columns, and their foreign keys are added
            // once UserAccounts and ChannelProviders exist.
            migrationBuilder.CreateTable(
                name: "UserAccountChannelProviders",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Number = table.Column<string>(maxLength: 255, nullable: false),
                    OwnerId = table.Column<Guid>(nullable: true),
                    ProviderId = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserAccountChannelProviders", x => x.Id);
                });

            // Created after Modules and ServiceRequestTypes, the two tables its inline foreign
            // keys reference. It is the only table here whose foreign keys are declared inside
            // CreateTable.
            migrationBuilder.CreateTable(
                name: "ServiceRequestTypeModule",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    ModuleId = table.Column<Guid>(nullable: false),
                    RequestTypeId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceRequestTypeModule", x => x.Id);
                    // Deleting a Module removes every link row that carries its id.
                    table.ForeignKey(
                        name: "FK_ServiceRequestTypeModule_Modules_ModuleId",
                        column: x => x.ModuleId,
                        principalTable: "Modules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a ServiceRequestType removes every link row that carries its id.
                    table.ForeignKey(
                        name: "FK_ServiceRequestTypeModule_ServiceRequestTypes_RequestTypeId",
                        column: x => x.RequestTypeId,
                        principalTable: "ServiceRequestTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Restrict stops a Country from being deleted while any Account still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_Accounts_Countries_CountryId",
                table: "Accounts",
                column: "CountryId",
                principalTable: "Countries",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Confirmations.TransactionId references TransactionLogHeaders.Id. Referenced header
            // rows cannot be deleted while the confirmations remain.
            migrationBuilder.AddForeignKey(
                name: "FK_Confirmations_TransactionLogHeaders_TransactionId",
                table: "Confirmations",
                column: "TransactionId",
                principalTable: "TransactionLogHeaders",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // A TransferType that is still used by an Invoice cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Invoice_TransferTypes_TransferTypeId",
                table: "Invoice",
                column: "TransferTypeId",
                principalTable: "TransferTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Matches the Restrict behaviour set on the Owner relationship in the model: a user
            // with modules cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Modules_UserAccounts_OwnerId",
                table: "Modules",
                column: "OwnerId",
                principalTable: "UserAccounts",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // A ReceivingCountries row cannot be deleted while any PrimaryKeyAssignments row
            // references it.
            migrationBuilder.AddForeignKey(
                name: "FK_PrimaryKeyAssignments_ReceivingCountries_ReceivingCountryId",
                table: "PrimaryKeyAssignments",
                column: "ReceivingCountryId",
                principalTable: "ReceivingCountries",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // A request type that is still used by a ServiceRequest cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_ServiceRequests_ServiceRequestTypes_RequestTypeId",
                table: "ServiceRequests",
                column: "RequestTypeId",
                principalTable: "ServiceRequestTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // ResultCodeId references ErrorTypes.Id, so an ErrorTypes row that is in use as a
            // result code cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_ServiceRequestResults_ErrorTypes_ResultCodeId",
                table: "ServiceRequestResults",
                column: "ResultCodeId",
                principalTable: "ErrorTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // A ServiceRequest with log headers cannot be deleted until those headers are removed
            // or detached.
            migrationBuilder.AddForeignKey(
                name: "FK_TransactionLogHeaders_ServiceRequests_ServiceRequestId",
                table: "TransactionLogHeaders",
                column: "ServiceRequestId",
                principalTable: "ServiceRequests",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // A header cannot be deleted while tails still point to it. Tails have to be removed
            // first.
            migrationBuilder.AddForeignKey(
                name: "FK_TransactionLogTails_TransactionLogHeaders_TransactionLogHeaderId",
                table: "TransactionLogTails",
                column: "TransactionLogHeaderId",
                principalTable: "TransactionLogHeaders",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Each of the UserAccounts lookup keys below, for payment type, currency and country,
            // blocks deleting a lookup row that is still in use.
            migrationBuilder.AddForeignKey(
                name: "FK_UserAccounts_PaymentTypes_PaymentTypeId",
                table: "UserAccounts",
                column: "PaymentTypeId",
                principalTable: "PaymentTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_UserAccounts_Currencies_CurrencyId",
                table: "UserAccounts",
                column: "CurrencyId",
                principalTable: "Currencies",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_UserAccounts_Countries_CountryId",
                table: "UserAccounts",
                column: "CountryId",
                principalTable: "Countries",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // LastTransactionId, LastTransferId and PendingTransactionId each reference
            // TransactionLogHeaders.Id under their own constraint name. A header named by any of
            // them cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_UserAccounts_Transaction_LastTransactionId",
                table: "UserAccounts",
                column: "LastTransactionId",
                principalTable: "TransactionLogHeaders",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_UserAccounts_Transaction_LastTransferId",
                table: "UserAccounts",
                column: "LastTransferId",
                principalTable: "TransactionLogHeaders",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_UserAccounts_TransactionLogHeaders_PendingTransactionId",
                table: "UserAccounts",
                column: "PendingTransactionId",
                principalTable: "TransactionLogHeaders",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // ReferenceTransactionId also references TransactionLogHeaders. A tail's two keys may
            // therefore point into the same table.
            migrationBuilder.AddForeignKey(
                name: "FK_TransactionLogTails_Transaction_ReferenceTransactionId",
                table: "TransactionLogTails",
                column: "ReferenceTransactionId",
                principalTable: "TransactionLogHeaders",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // TransactionStatusId references TransactionLogHeaders.Id, so a queued transaction's
            // header cannot be deleted while the queue row exists.
            migrationBuilder.AddForeignKey(
                name: "FK_TransactionOutboundQueue_Transaction_TransactionStatusId",
                table: "TransactionOutboundQueue",
                column: "TransactionStatusId",
                principalTable: "TransactionLogHeaders",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // A UserAccount that still has channel provider rows cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_UserAccountChannelProviders_UserAccounts_OwnerId",
                table: "UserAccountChannelProviders",
                column: "OwnerId",
                principalTable: "UserAccounts",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // A ChannelProvider that is still linked to a user cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_UserAccountChannelProviders_ChannelProviders_ProviderId",
                table: "UserAccountChannelProviders",
                column: "ProviderId",
                principalTable: "ChannelProviders",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // A non-unique index lets the database find a module's link rows without scanning the
            // table, which also supports the cascade on module delete. Many rows may share a
            // ModuleId.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceRequestTypeModule_ModuleId",
                table: "ServiceRequestTypeModule",
                column: "ModuleId");

            // This index does the same for RequestTypeId, serving lookups and cascading deletes
            // from the ServiceRequestTypes side.
            migrationBuilder.CreateIndex(
                name: "IX_ServiceRequestTypeModule_RequestTypeId",
                table: "ServiceRequestTypeModule",
                column: "RequestTypeId");
        }
    }
}
