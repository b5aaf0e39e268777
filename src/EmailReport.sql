CREATE TABLE EmailBase
(
    EmailUsername nvarchar(50),
    EmailPwd nvarchar(50),
    SMTPServer nvarchar(50)
);

CREATE TABLE ReportTo
(
    EmailAddress nvarchar(100)
);
