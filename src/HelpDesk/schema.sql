-- Esquema de la base de datos helpdesk (MariaDB): solo las columnas que usa el programa.

CREATE TABLE IF NOT EXISTS tb_usuarios (
    dni VARCHAR(20) NOT NULL PRIMARY KEY,
    nombre VARCHAR(150) NOT NULL,
    clave CHAR(64) NOT NULL, -- SHA-256 en hexadecimal: SHA2('clave', 256)
    celular VARCHAR(20) NOT NULL DEFAULT '',
    ipress VARCHAR(150) NOT NULL DEFAULT '',
    correo VARCHAR(150) NOT NULL DEFAULT '',
    dite TINYINT NOT NULL DEFAULT 0 -- 1 = monitor
);

CREATE TABLE IF NOT EXISTS tb_tipopregunta (
    pregunta VARCHAR(150) NOT NULL PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS tb_registros (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    fecha DATE NOT NULL,
    hora TIME NOT NULL,
    tipopregunta VARCHAR(150) NOT NULL,
    observacion TEXT NOT NULL,
    archivo VARCHAR(255) NOT NULL DEFAULT '',
    dni VARCHAR(20) NOT NULL,
    dni_monitor VARCHAR(20) NOT NULL,
    estado TINYINT NOT NULL DEFAULT 0 -- 0 pendiente; 1 y 3 respondida
);

CREATE TABLE IF NOT EXISTS tb_respuestas (
    id INT NOT NULL -- id de la consulta (tb_registros.id) que responde
);
