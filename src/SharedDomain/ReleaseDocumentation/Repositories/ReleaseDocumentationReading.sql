create table gen.ReleaseDocumentationReading (
    ReadingId            int identity(1,1) not null primary key,
    UserId               int not null,
    Version              nvarchar(50) null,
    ReadingDate          datetime not null,
    ReadingTimeInSeconds int not null,
    HiddenVersion        nvarchar(50) null
)
