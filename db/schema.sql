CREATE TABLE IF NOT EXISTS "Configs" (
    "Key" varchar(100) NOT NULL,
    "Site" varchar(50) NOT NULL,
    "Lang" varchar(10) NOT NULL,
    "Content" text,
    PRIMARY KEY ("Key", "Site", "Lang")
);

-- Closing time of the shop, HH:mm; the batch close is sent 30 minutes before it.
INSERT INTO "Configs" VALUES ('time_app_close', 'main', 'vn', '21:00') ON CONFLICT DO NOTHING;
