-- Esquema efact_log: logs y correos en cola de lib_r.CfdiUtil
create database if not exists efact_log default character set utf8mb4;
use efact_log;

create table if not exists log3 (
	lg_hora datetime,
	lg_prog varchar(100),
	lg_rfc varchar(20),
	lg_desc varchar(4000)
);

create table if not exists log4 (
	lg_hora datetime,
	lg_server varchar(100),
	lg_prog varchar(100),
	lg_rfc varchar(20),
	lg_desc varchar(4000)
);

create table if not exists emails (
	em_id int auto_increment primary key,
	em_to varchar(1000),
	em_from varchar(200),
	em_subject varchar(500),
	em_body text(32000)
);

create table if not exists emails_file (
	ef_id int,
	ef_line int,
	ef_nom_arch varchar(255),
	ef_text longtext,
	primary key (ef_id, ef_line)
);
